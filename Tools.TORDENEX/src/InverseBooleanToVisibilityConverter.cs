/*
 * Inverts WPF's BooleanToVisibilityConverter: true maps to Collapsed and false maps to Visible.
 */
using System.Globalization;
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace Tools.TORDENEX;

public class InverseBooleanToVisibilityConverter : IValueConverter
{
    private readonly BooleanToVisibilityConverter _converter = new BooleanToVisibilityConverter();
    public object Convert(object value,
                          Type targetType,
                          object parameter,
                          CultureInfo culture)
    {
        var val = _converter.Convert(value, targetType, parameter, culture) as Visibility?;
        // Only a Collapsed result from the inner converter gives Visible. Any other result,
        // including null, gives Collapsed.
        return val == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
    {
        var val = _converter.ConvertBack(value, targetType, parameter, culture) as bool?;
        // Visible converts back to false, while Collapsed or Hidden come back as true.
        return !(val == true);
    }
}
