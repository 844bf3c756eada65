/*
 * A modal message dialog whose buttons are built from a comma-separated list of labels, and the
 * clicked button's index becomes AnswerButtonIndex. More than one label marks the dialog as a
 * question, and one label is made the default button and one the cancel button. A static count of
 * loaded dialogs raises FirstWindowOpening when the first dialog loads and LastWindowClosing when
 * the count returns to zero.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolTip=System.Windows.Controls.ToolTip;

namespace Tools.TORDENEX;

/// <summary>
/// Interaction logic for TORDENEXDialog.xaml.
/// </summary>
public partial class TORDENEXDialog : INotifyPropertyChanged
{
    private string? _detail;
    private string? _question;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void NotifyPropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// The answer recorded when the window's own close button is used instead of a generated
    /// button.
    /// </summary>
    private readonly int _cancelIndex;
    
    public static event EventHandler? FirstWindowOpening;
    public static event EventHandler? LastWindowClosing;

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        this.DragMove();
    }

    /// <summary>
    /// Simple dialog window showing a message with a configurable set of buttons.
    /// </summary>
    internal TORDENEXDialog(Window owner, bool isWarning, string title, string detail, string question, string buttonsText, int primaryIndex = 0, int cancelIndex = 0)
    {
        // Labels are split on commas without trimming, so "Yes, No" yields " No". Primary and
        // cancel both default to index 0, so a lone "OK" is both the default and the cancel
        // button.
        var buttons = buttonsText.Split(",");
        Title = title;
        Detail = detail;
        Question = question;
        IsQuestion = buttons.Length > 1;
        IsWarning = isWarning;
        _cancelIndex = cancelIndex;

        InitializeComponent();

        for (int i = 0; i < buttons.Length; i++)
        {
            var button = new Button
            {
                Content = buttons[i],
                MinWidth = 80, 
                Width = double.NaN
            };

            button.Click += MexButton_Click;
            if (i == primaryIndex)
            {
                button.Style = Application.Current.Resources["PrimarySmall"] as Style;
                button.IsDefault = true;
            }
            else
            {
                button.Style = Application.Current.Resources["SecondarySmall"] as Style;
            }

            // Escape activates the button at cancelIndex; an index outside the list leaves no
            // cancel button, just as primaryIndex does for the default.
            button.IsCancel = i == cancelIndex;
            if (i > 0)
            {
                // Every button after the first gets a left margin of 20 to space it from its
                // neighbour.
                button.Margin = new Thickness(20,0,0,0);
            }
            ButtonStackPanel.Children.Add(button);
        }


        Owner = owner;
        DataContext = this;
    }
    /// <summary>
    /// A plain message with no question text and a single OK button.
    /// </summary>
    internal TORDENEXDialog(Window owner, bool isWarning, string title, string detail) : this(owner, isWarning, title, detail, "", "OK")
    {
    }

    internal TORDENEXDialog(Window owner, bool isWarning, string title, string detail,  string buttons) : this(owner, isWarning, title, detail, "", buttons)
    {
    }

    public int AnswerButtonIndex { get; private set; }

    public bool IsQuestion { get; set; }

    public bool IsWarning { get; set; }

    public bool IsInfo => !IsWarning;
  

    public string Detail
    {
        get => _detail ?? "";
        set
        {
            if (_detail != value)
            {
                _detail = value;
                NotifyPropertyChanged(nameof(Detail));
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
                NotifyPropertyChanged(nameof(Question));
            }
        }
    }

    /// <summary>
    /// Shared by all dialogs; Window_Loaded increments it and Window_Closed decrements it.
    /// </summary>
    public static int WindowCount { get; private set; }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Only records the answer; this handler does not close the window itself.
        AnswerButtonIndex = _cancelIndex;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        WindowCount++;
        if (WindowCount == 1)
        {
            this.OnFirstWindowOpening(this, new EventArgs());
        }
    }

    private void Window_Closed(object sender, EventArgs e)
    {
        WindowCount--;
        if (WindowCount == 0)
        {
            OnLastWindowClosing(this,new EventArgs());
        }


    }

    private void OnFirstWindowOpening(object sender, EventArgs e)
    {
        if(FirstWindowOpening != null)
        {
            EventHandler handle = FirstWindowOpening;
            if ( handle!= null)
            {
                handle(sender, e);
            }
        }
    }
    private void OnLastWindowClosing( object sender, EventArgs e)
    {
        if (LastWindowClosing != null)
        {
            EventHandler handle = LastWindowClosing;
            if (handle != null)
            {
                handle(sender, e);
            }
        }
    }

    /// <summary>
    /// On All text shown, the window is positioned in the middle depending on the text length.
    /// </summary>
    private void OnContentRendered(object? sender, EventArgs e)
    {
        // Moves the window left by half of its width beyond 136, e.g. a width of 536 shifts it 200
        // units left.
        this.Left -= (this.Width-136) / 2;
    }

    private void MexButton_Click(object? sender, RoutedEventArgs e)
    {
        // Index of the clicked button among ButtonStackPanel's children; the constructor adds the
        // buttons in label order.
        AnswerButtonIndex = ButtonStackPanel.Children.IndexOf((sender as UIElement)!);

        DialogResult = true;
        Close();
    }
}
