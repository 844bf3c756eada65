// Stand-in for SvgViewbox of the SVG control library that the XAML's svgc: prefix names, which is
// not served as a package. No SVG renderer is rebuilt: it is a plain control that draws nothing.
// Its area is filled with a transparent brush only so that it takes the mouse events the XAML
// attaches to it, as the icon it replaces would.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://sharpvectors.codeplex.com/svgc/", "SharpVectors.Converters")]

namespace SharpVectors.Converters
{
    public class SvgViewbox : Control
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }
    }
}
