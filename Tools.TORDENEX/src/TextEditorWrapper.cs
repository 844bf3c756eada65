using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Tools.TORDENEX;

/// <summary>
/// Reaches WPF's internal text editor, the one a read-only TextBox uses, through reflection, so
/// that a TextBlock can select its text and copy it.
/// </summary>
public class TextEditorWrapper
{
    private static readonly Type TextEditorType =
        typeof(TextBlock).Assembly.GetType("System.Windows.Documents.TextEditor")!;
    private static readonly Type TextContainerType =
        typeof(TextBlock).Assembly.GetType("System.Windows.Documents.ITextContainer")!;
    private static readonly PropertyInfo IsReadOnlyProperty =
        TextEditorType.GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly PropertyInfo TextViewProperty =
        TextEditorType.GetProperty("TextView", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly PropertyInfo TextContainerTextViewProperty = TextContainerType.GetProperty("TextView")!;
    private static readonly PropertyInfo TextBlockTextContainerProperty =
        typeof(TextBlock).GetProperty("TextContainer", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly MethodInfo RegisterCommandHandlersMethod =
        TextEditorType.GetMethod("RegisterCommandHandlers", BindingFlags.Static | BindingFlags.NonPublic, null,
            new[] { typeof(Type), typeof(bool), typeof(bool), typeof(bool) }, null)!;

    private readonly object _editor;

    private TextEditorWrapper(object textContainer, FrameworkElement uiScope)
    {
        // The last argument turns undo off: the text is read-only.
        _editor = Activator.CreateInstance(TextEditorType, BindingFlags.Instance | BindingFlags.NonPublic, null,
            new[] { textContainer, uiScope, false }, null)!;
    }

    /// <summary>
    /// Gives every control of the type the editor's selection, copy and navigation commands.
    /// </summary>
    public static void RegisterCommandHandlers(Type controlType, bool acceptsRichContent, bool readOnly,
        bool registerEventListeners)
    {
        RegisterCommandHandlersMethod.Invoke(null,
            new object[] { controlType, acceptsRichContent, readOnly, registerEventListeners });
    }

    /// <summary>
    /// Attaches a read-only editor to the text of the TextBlock.
    /// </summary>
    public static TextEditorWrapper CreateFor(TextBlock textBlock)
    {
        var textContainer = TextBlockTextContainerProperty.GetValue(textBlock)!;
        var wrapper = new TextEditorWrapper(textContainer, textBlock);
        IsReadOnlyProperty.SetValue(wrapper._editor, true);
        TextViewProperty.SetValue(wrapper._editor, TextContainerTextViewProperty.GetValue(textContainer));
        return wrapper;
    }
}
