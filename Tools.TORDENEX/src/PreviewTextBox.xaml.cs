/*
 * A text box control that exposes two bindable strings, PreviewText (default "Type to Filter") and
 * RealText (default empty), for its own markup to bind to. Setting DataContext to the control
 * itself lets those bindings resolve without a binding source. Both change callbacks are empty, so
 * changes flow only through bindings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Tools.TORDENEX
{

    public partial class PreviewTextBox : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public PreviewTextBox()
        {
            // DataContext is the control itself, so markup bindings such as {Binding PreviewText}
            // read its own dependency properties.
            DataContext = this;
            InitializeComponent();
        }

        protected void OnPropertyChanged(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));

        public string PreviewText
        {
            get => (string)GetValue(PreviewTextProperty);
            set => SetValue(PreviewTextProperty, value);
        }
        /// <summary>
        /// The "Type to Filter" default applies until a value is set; the change callback does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty PreviewTextProperty =
            DependencyProperty.Register
            ("PreviewText", typeof(string), typeof(PreviewTextBox), new FrameworkPropertyMetadata("Type to Filter", OnPreviewTextChanged));
        private static void OnPreviewTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        public string RealText
        {
            get => (string)GetValue(RealTextProperty);
            set => SetValue(RealTextProperty, value);
        }
        /// <summary>
        /// Starts as an empty string rather than null, separate from the preview text.
        /// </summary>
        public static readonly DependencyProperty RealTextProperty =
            DependencyProperty.Register
            ("RealText", typeof(string), typeof(PreviewTextBox), new FrameworkPropertyMetadata("", OnRealTextChanged));
        private static void OnRealTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
    }

}
