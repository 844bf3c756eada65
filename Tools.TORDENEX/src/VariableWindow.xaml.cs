/*
 * A borderless dialog that adds either a new class or a variable to the owning MainWindow,
 * depending on the ClassEnabled toggle. IsValueVisible hides the value input when the type is
 * "array" or when in class mode. It is re-announced whenever the type selection or the mode
 * changes. A static WindowCount, shared by all instances, raises FirstWindowOpening when it goes
 * from zero to one and LastWindowClosing when it returns to zero. AddEntry_Click hands the input
 * to the owner and then closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Tools.TORDENEX
{

    public partial class VariableWindow : Window, INotifyPropertyChanged
    {

        private string? _detail;
        private string? _question;
        private bool? _classEnabled;

        private void NotifyPropertyChanged(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Incremented in Loaded and decremented in Closed, so it counts windows that have loaded
        /// and not yet closed.
        /// </summary>
        public static int WindowCount { get; private set; }
        public static event EventHandler? FirstWindowOpening;
        public static event EventHandler? LastWindowClosing;
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Lets the user drag the window by pressing anywhere on it, since DragMove moves the
            // window while the left button stays down.
            DragMove();
        }
        internal VariableWindow(Window owner, string title)
        {
            Title = title;

            InitializeComponent();

            Owner = owner;
            DataContext = this;

            // This must come after InitializeComponent, which creates TypeComboBox. The list order
            // makes index 0 "array", which IsValueVisible relies on.
            TypeComboBox.ComboBoxItems = "array, bool, number, string";
        }

        // Bindables
        public bool IsValueVisible
        {
            get
            {
                // Example: selecting "number" (index 2) outside class mode shows the value input;
                // "array" (index 0) or class mode hides it.
                if (TypeComboBox.SelectedIndex != 0 && !ClassEnabled)
                    return true;
                return false;
            }
        }
        public int AnswerButtonIndex { get; private set; }
        public bool IsQuestion { get; set; }
        public bool IsWarning { get; set; }
        public bool IsInfo => !IsWarning;
        public bool ClassEnabled
        {
            // An unset toggle reads as false, which means variable mode.
            get => _classEnabled ?? false;
            set
            {
                if (_classEnabled != value)
                {
                    _classEnabled = value;
                    // Notifies only on an actual change.
                    NotifyPropertyChanged("ClassEnabled");
                }
            }
        }

        public string Detail
        {
            get => _detail ?? "";

            set
            {
                if (_detail != value)
                {
                    _detail = value;
                    NotifyPropertyChanged("Detail");
                }
            }
        }

        public string Question
        {
            get => _question ?? "";
            set
            {
                if (_question != value)
                {
                    _question = value;
                    NotifyPropertyChanged("Question");
                }
            }
        }
        // End Bindables

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void VariableWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded raises the opening event only for the first live window.
            WindowCount++;

            if (WindowCount == 1)
            {
                OnFirstWindowOpening(this, new EventArgs());
            }
        }

        private void VariableWindow_Closed(object sender, EventArgs e)
        {
            WindowCount--;

            // Only the last window to close raises the closing event.
            if (WindowCount == 0)
            {
                OnLastWindowClosing(this, new EventArgs());
            }
        }

        private void OnFirstWindowOpening(object sender, EventArgs e)
        {
            FirstWindowOpening?.Invoke(sender, e);
        }

        private void OnLastWindowClosing(object sender, EventArgs e)
        {
            LastWindowClosing?.Invoke(sender, e);
        }

        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            // IsValueVisible is computed from the selection, so the binding has to be told to
            // re-read it.
            NotifyPropertyChanged("IsValueVisible");
        }

        private void AddClass()
        {
            MainWindow? owner = this.Owner as MainWindow;
            if (owner != null)
            {
                // Null inputs are passed on as empty strings.
                owner.AddClassToSelected(NameInput.Text == null ? "" : NameInput.Text, BasePathInput.Text == null ? "" : BasePathInput.Text);
            }
        }

        private void AddVariable()
        {
            // New rows are marked edited at level "0".
            ClassEditorRow classParam = new(){
                Type = TypeComboBox.SelectionText,
                Name = NameInput.Text == null ? "" : NameInput.Text,
                Edited = true,
                Level = "0"
            };

            // Arrays get "{}" as both the current and the original value and ignore the value
            // input. Other types copy the typed text into both.
            if (classParam.Type == "array")
            {
                classParam.Value = "{}";
                classParam.OriginalValue = "{}";
            }
            else
            {
                classParam.Value = ValueInput.Text == null ? "" : ValueInput.Text;
                classParam.OriginalValue = classParam.Value;
            }
            
            // If the owner is not a MainWindow, nothing is added, and the window still closes
            // afterwards.
            MainWindow? owner = this.Owner as MainWindow;
            if (owner != null)
            {
                owner.AddNewClassValue(classParam);
            }
        }

        private void AddEntry_Click(object sender, RoutedEventArgs e)
        {
            if (ClassEnabled)
            {
                AddClass();
            } else
            {
                AddVariable();
            }

            Close();
        }

        private void OnEntryChangeClick(object sender, RoutedEventArgs e)
        {
            ClassEnabled = !ClassEnabled;
            NotifyPropertyChanged("ClassEnabled");
            // IsValueVisible depends on ClassEnabled, so flipping the mode must refresh it as
            // well.
            NotifyPropertyChanged("IsValueVisible");
        }
    }
}
