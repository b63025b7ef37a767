/*
 * Chooses a header template for grouped search results from the group's name.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace IxdeLia.Wpf.Common.Selectors
{
    public class SearchHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DocumentHeaderTemplate { get; set; }
        public DataTemplate PartialMatchTemplate { get; set; }
        public DataTemplate EmptyTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var group = item as CollectionViewGroup;
            if (group != null)
            {
                var value = group.Name;
                if (value is bool)
                {
                    // A group named false gets PartialMatchTemplate and one named true gets
                    // EmptyTemplate. A non-group item, or a group whose name is not a bool, gets
                    // DocumentHeaderTemplate. An unset template property returns null.
                    var isEmpty = (bool)value;
                    if (!isEmpty)
                    {
                        return PartialMatchTemplate;
                    }
                    return EmptyTemplate;
                }
            }
            return DocumentHeaderTemplate;
        }
    }
}
