/*
 * Defines an attached ImageSource property, defaulting to null, so an image can be attached to a
 * Button. The accessors accept only Button elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tools.TORDENEX;

internal static class PropertyExtensions
{
    public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.RegisterAttached("ImageSource", typeof(ImageSource), typeof(PropertyExtensions), new PropertyMetadata(null));

    public static void SetImageSource(Button element, ImageSource value)
    {
        element.SetValue(ImageSourceProperty, value);
    }

    public static ImageSource GetImageSource(Button element)
    {
        // The cast relies on the registered property type, which WPF checks whenever a value is
        // set.
        return (ImageSource)element.GetValue(ImageSourceProperty);
    }
}
