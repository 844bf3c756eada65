/*
 * Searches the WPF visual tree: FindChild goes down from an element and FindParent goes up from
 * one. Both return null when nothing matches.
 */
using System.Windows;
using System.Windows.Media;

public static class DependencyObjectExtensions
{
    /// <summary>
    /// Depth-first, pre-order search: the starting element is tested first, then each child subtree
    /// in order, and the first match wins. The name is only handed to the predicate.
    /// </summary>
    public static T FindChild<T>(this DependencyObject parent, string name, Func<T, string, bool> predicate) where T : DependencyObject
    {
        if (parent == null)
            return null;

        if (parent is T && predicate((T)parent, name))
        {
            return (T)parent;
        }

        var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < childrenCount; i++)
        {
            var found = FindChild<T>(VisualTreeHelper.GetChild(parent, i), name, predicate);
            if (found != null)
                return found;
        }

        return null;
    }

    /// <summary>
    /// Starts at the child's visual parent, never the child itself, and returns null at the first
    /// ancestor that is not a FrameworkElement. Otherwise it returns the nearest ancestor of type T
    /// whose Name equals parentName.
    /// </summary>
    public static T FindParent<T>(this DependencyObject child, string parentName) where T : DependencyObject
    {
        if (child == null) return null;

        //get parent item
        DependencyObject parentObject = VisualTreeHelper.GetParent(child);

        //we've reached the end of the tree
        if (parentObject == null) return null;

        //check if the parent matches the type and name we're looking for
        T parent = null;
        do
        {
            if (parentObject is FrameworkElement)
            {
                if (((FrameworkElement)parentObject).Name == parentName && parentObject is T)
                {
                    parent = (T)parentObject;
                    break;
                }
            }
            else
            {
                break;
            }
            parentObject = VisualTreeHelper.GetParent(parentObject);
        } while (parentObject != null);

        return parent;
    }
}
