/*
 * Walks up the visual tree from an element's parent until it reaches the hosting MainWindow; the
 * element must be inside one.
 */
using HtmlAgilityPack;
using System.Windows;
using System.Windows.Media;

namespace Tools.TORDENEX;

public static class UIHelpers
{
    public static MainWindow GetMainWindow(DependencyObject obj)
    {
        DependencyObject parent = VisualTreeHelper.GetParent(obj);
        while (parent is not MainWindow)
        {
            parent = VisualTreeHelper.GetParent(parent);
        }

        return parent as MainWindow;
    }
}
