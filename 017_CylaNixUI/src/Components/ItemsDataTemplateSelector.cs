/*
 * Chooses item templates by null check: a null item gets ImportItem, and any non-null item gets
 * OtherItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace CylaNix.UI.Components
{
    public class ItemsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImportItem { get; set; }

        public DataTemplate OtherItem { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item != null
                ? OtherItem
                : ImportItem;
        }
    }
}
