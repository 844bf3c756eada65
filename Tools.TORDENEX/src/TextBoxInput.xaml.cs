/*
 * A titled text input that can roll back edits. When first loaded it records the current Text as a
 * checkpoint. After that, IsModified compares Text with the checkpoint. Every keystroke raises
 * ValueChanged and a change notification for IsModified. The cancel button calls Restore to put
 * the checkpoint back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Tools.TORDENEX
{

    public partial class TextBoxInput : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until CheckPoint runs. Compared by string value, so null and empty count as
        /// different.
        /// </summary>
        private string? _checkpointValue;   // The value of the text when the “Accepted” the control values
        public event PropertyChangedEventHandler? PropertyChanged;

        public TextBoxInput()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void NotifyPropertyChanged(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        public event EventHandler? ValueChanged;

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CheckPoint();
            // Loaded can fire again if the control re-enters the visual tree; removing the handler
            // keeps later loads from overwriting the first checkpoint.
            Loaded -= UserControl_Loaded;       // Unsubscribe the handler
        }

        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValueChanged?.Invoke(this, e);
            // IsModified is computed and has no setter, so its change must be announced by hand.
            NotifyPropertyChanged("IsModified");
        }

        // Bindables

        public string? Title
        {
            get => GetValue(TitleProperty) as string;
            set => SetValue(TitleProperty, value);
        }

        public string? Tooltip
        {
            get => (string?)GetValue(TooltipProperty);
            set => SetValue(TooltipProperty, value);
        }

        public string? Text
        {
            get => (string?)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public object? SettingValue
        {
            get => Text;
            // The dynamic cast puts off conversion until run time. A non-string value fails when
            // assigned, not at compile time.
            set => Text = (dynamic?)value;
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TextBoxInput));
        public static readonly DependencyProperty TooltipProperty =
            DependencyProperty.Register("Tooltip", typeof(string), typeof(TextBoxInput));
        /// <summary>
        /// Registered without a default, so Text starts as null. IsModified is false at first
        /// because the checkpoint is also null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBoxInput));

        // Cancel
        public void CheckPoint()
        {
            _checkpointValue = Text;
            NotifyPropertyChanged("IsModified");
        }
        public void Restore()
        {
            // Setting the dependency property does not notify IsModified, so it is raised here.
            Text = _checkpointValue;
            NotifyPropertyChanged("IsModified");
        }
        /// <summary>
        /// Example: with checkpoint "abc", typing "abd" gives true; typing back to "abc" gives
        /// false.
        /// </summary>
        public bool IsModified => Text != _checkpointValue;

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Restore();
        }

    }
}
