/*
 * Finds a named element of type T by searching the visual tree depth-first from a given parent.
 */
using System.Windows;
using System.Windows.Media;

namespace ObreLix.Utils
{
    public static class VisualComponentHelper
    {
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // The parent is checked before its children, and the first match in child order is
            // returned; null means there is no match anywhere below.
            if (parent is T dependencyObject && (dependencyObject as FrameworkElement).Name == childName)
            {
                return (T)parent;
            }

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                foundChild = FindChild<T>(child, childName);

                if (foundChild != null) break;
            }

            return foundChild;
        }
    }
}
