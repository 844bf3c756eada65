/*
 * Adds an attached FormattedText property that puts a single Inline, such as the Span from
 * BoldHeaderConverter, into a TextBlock's content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Tools.TORDENEX;

public static class TextBlockEx
{
    public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached("FormattedText", typeof(Inline), typeof(TextBlockEx), new PropertyMetadata(null, OnFormattedTextChanged));

    public static Inline GetFormattedText(DependencyObject depObj)
    {
        // The getter throws on a null target, while the setter silently ignores it.
        if (depObj == null) throw new ArgumentNullException("depObj");

        return (Inline)depObj.GetValue(FormattedTextProperty);
    }

    public static void SetFormattedText(DependencyObject depObj, Inline value)
    {
        if (depObj != null)
            depObj.SetValue(FormattedTextProperty, value);
    }

    private static void OnFormattedTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        TextBlock item = o as TextBlock;
        if (item == null) return;

        var inline = (Inline)e.NewValue;
        // Old inlines are always cleared first, so a null value empties the TextBlock. Targets
        // that are not TextBlocks are left alone.
        item.Inlines.Clear();
        if (inline != null)
            item.Inlines.Add(inline);
    }
}
