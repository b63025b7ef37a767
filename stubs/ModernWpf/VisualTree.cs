// Stand-in for ModernWpf.VisualTree (NuGet ModernWpfUI, not served): the one helper 008 calls.
using System.Windows;
using System.Windows.Media;

namespace ModernWpf
{
    public static class VisualTree
    {
        /// <summary>
        /// Depth-first search of the visual tree below <paramref name="element"/> for the first
        /// FrameworkElement whose Name is <paramref name="name"/>; null when there is none.
        /// </summary>
        public static FrameworkElement FindDescendantByName(DependencyObject element, string name)
        {
            if (element == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is FrameworkElement frameworkElement && frameworkElement.Name == name)
                {
                    return frameworkElement;
                }

                var found = FindDescendantByName(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
