/*
 * Shows an element only when every bound value is the boolean true, using WPF's
 * BooleanToVisibilityConverter for the final mapping. Converting back throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Tools.TORDENEX;

public class MultiBoolToVisConverter : IMultiValueConverter
{
    private readonly BooleanToVisibilityConverter _converter = new BooleanToVisibilityConverter();
    public object Convert(object[] values,
                          Type targetType,
                          object parameter,
                          CultureInfo culture)
    {
        var vis = new ObservableCollection<bool>();
        foreach (var val in values)
        {
            // Anything that is not a bool, including null or an unset value, counts as false, so
            // the values true and "x" give Collapsed.
            if (val is bool)
                vis.Add((bool)val);
            else
                vis.Add(false);
        }

        // All is true for an empty array, so a binding with no values yields Visible.
        var result = vis.All(x => x);
        var visibility = _converter.Convert(result, targetType, parameter, culture) as Visibility?;
        return visibility != null ? visibility : Visibility.Collapsed;
    }

    public object[] ConvertBack(object value,
                                System.Type[] targetTypes,
                                object parameter,
                                System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException("Cannot convert back");
    }
}
