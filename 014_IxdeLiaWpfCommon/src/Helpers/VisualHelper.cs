using System.Windows;
using System.Windows.Media;

namespace IxdeLia.Wpf.Common.Helpers
{
    public static class VisualHelper
    {
        /// <summary>
        /// Starts from the parent, so the start node itself never matches, and returns the nearest
        /// ancestor of type T, or null at the root.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject current) where T : DependencyObject
        {
            //move to parent
            current = VisualTreeHelper.GetParent(current);
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }

                current = VisualTreeHelper.GetParent(current);
            }
            return default;
        }
    }
}
