/*
 * A collapsible section control whose title, separator flag, content, expansion and tooltip are
 * held in dependency properties. The constructor makes the control its own DataContext so that
 * bindings inheriting it reach these properties. Clicking the header flips IsExpanded, and
 * dragging over the header opens the section while refusing drops on it. On first load the Tooltip
 * value is copied onto the header and title elements.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Tools.TORDENEX
{
    /// <summary>
    /// Interaction logic for AccordionSection.xaml
    /// </summary>
    public partial class AccordionSection : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",
                typeof(string),
                typeof(AccordionSection));

        public static readonly DependencyProperty SeparatorProperty =
            DependencyProperty.Register("Separator",
                typeof(bool),
                typeof(AccordionSection));

        public static readonly DependencyProperty UserContentProperty =
            DependencyProperty.Register("UserContent",
                typeof(object),
                typeof(AccordionSection),
                null);

        /// <summary>
        /// Registered under the name IsExpanded although the field is called ExpandedProperty. With
        /// no metadata its default is false, which the unboxing getter relies on.
        /// </summary>
        public static readonly DependencyProperty ExpandedProperty =
            DependencyProperty.Register("IsExpanded",
                typeof(bool),
                typeof(AccordionSection));

        public static readonly DependencyProperty TooltipProperty =
            DependencyProperty.Register("Tooltip",
                typeof(string),
                typeof(AccordionSection));

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public string Title
        {
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }

        public bool Separator
        {
            get { return (bool)GetValue(SeparatorProperty); }
            set { SetValue(SeparatorProperty, value); }
        }

        public object UserContent
        {
            get
            {
                return GetValue(UserContentProperty);
            }
            set
            {
                SetValue(UserContentProperty, value);
            }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(ExpandedProperty); }
            // The change notice names IsCollapsed, not IsExpanded. It is raised only when code
            // goes through this setter; a binding or SetValue call writing the dependency property
            // directly skips it.
            set
            {
                SetValue(ExpandedProperty, value);
                NotifyPropertyChanged("IsCollapsed");
            }
        }

        public string Tooltip
        {
            get { return GetValue(TooltipProperty) as string; }
            set { SetValue(TooltipProperty, value); }
        }

        public AccordionSection()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsExpanded = !IsExpanded;
        }

        /// <summary>
        /// Marks every drag over the header as handled with no allowed effect, so nothing can be
        /// dropped on it.
        /// </summary>
        private void Border_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            e.Effects = DragDropEffects.None;
        }

        private void Border_DragEnter(object sender, DragEventArgs e)
        {
            IsExpanded = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RolloutHeader.ToolTip = Tooltip;
            RolloutTitle.ToolTip = Tooltip;
            // Unsubscribes after the first run, so later Loaded events do not copy the tooltip
            // again, and later Tooltip changes never reach the header or title.
            this.Loaded -= new RoutedEventHandler(this.UserControl_Loaded);
        }

        private void AddingArrayItem_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
