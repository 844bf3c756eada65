/*
 * Code-behind for a resource dictionary whose tooltip Opened handler extends the show time on the
 * target element and moves the tooltip to the target's left side in some cases.
 */
namespace Tools.TORDENEX
{
    public partial class TooltipResource : System.Windows.ResourceDictionary
    {
        public TooltipResource()
        {
            this.InitializeComponent();
        }
        
        private void ToolTip_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.ToolTip toolTip = ((System.Windows.Controls.ToolTip)(sender));
            System.Windows.UIElement target = toolTip.PlacementTarget;
            var mouse = System.Windows.Input.Mouse.GetPosition(target);
            
            // show for 32 seconds
            System.Windows.Controls.ToolTipService.SetShowDuration(target, 32000);
            
            // The tooltip flips left when the target's point (0, 8) has a positive X in tooltip
            // coordinates, or when the mouse is in the leftmost tenth of the target. For a width
            // of 200, a mouse X of 15 is below 20 and flips it.
            if (target.TranslatePoint(new System.Windows.Point(0d, 8d), toolTip).X > 0d || mouse.X < 0.1 * target.RenderSize.Width)
            {
                // move to the left of the target
                toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
            }
        }
    }
}
