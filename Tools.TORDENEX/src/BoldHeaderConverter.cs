/*
 * Turns a string into a WPF Span whose first line is bold when the text has more than one line.
 * Null or non-string input yields null, and converting back is not supported.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace Tools.TORDENEX;

public class BoldHeaderConverter : IValueConverter
{
    public FontWeight FontWeight { get; private set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null)
        {
            if (value is string asString)
            {
                // The two-character sequence backslash-n becomes a real line break, so escaped
                // text splits the same way as typed newlines.
                asString = asString.Replace("\\n", Environment.NewLine, true, CultureInfo.InvariantCulture); // Replace the twig implementation of it

                var newLine = asString.Split(Environment.NewLine);
                if (newLine.Length > 0)
                {
                    var span = new Span();
                    // For "Title" and "Body" on two lines this gives a bold "Title", a newline run
                    // and a normal "Body". A single-line string keeps normal weight.
                    span.Inlines.Add(new Run(newLine[0]) { FontWeight = newLine.Length == 1 ? FontWeights.Normal : FontWeights.Bold });
                    for (int i = 1; i < newLine.Length; i++)
                    {
                        span.Inlines.Add(new Run(Environment.NewLine)); // To allow WPF to wrap if needs be
                        span.Inlines.Add(new Run(newLine[i]));
                    }
                    return span;
                }
            }
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
