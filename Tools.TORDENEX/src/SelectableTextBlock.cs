using System.Windows;
using System.Windows.Controls;

namespace Tools.TORDENEX;

/// <summary>
/// This TextBlock adds support for selection and copy to clipboard from the
/// WPF TextBlock control.
/// </summary>
public class SelectableTextBlock : TextBlock
{
    private readonly TextEditorWrapper _editor;

    /// <summary>
    /// Runs once for the type. It makes the control focusable so it can take selection and copy
    /// commands, and removes the focus rectangle style.
    /// </summary>
    static SelectableTextBlock()
    {
        //override the Focusable property for anything of this type
        FocusableProperty.OverrideMetadata(typeof(SelectableTextBlock),
             new FrameworkPropertyMetadata(true));
        //override the command bindings
        TextEditorWrapper.RegisterCommandHandlers(typeof(SelectableTextBlock), true, true, true);
        //override style
        FocusVisualStyleProperty.OverrideMetadata(typeof(SelectableTextBlock),
                  new FrameworkPropertyMetadata());
    }

    public SelectableTextBlock()
    {
        // Bases the style on the TextBlock resource, so this subclass uses TextBlock styling
        // instead of looking up a style keyed to its own type.
        Style = new Style(GetType(), FindResource(typeof(TextBlock)) as Style);
        _editor = TextEditorWrapper.CreateFor(this);
    }
}
