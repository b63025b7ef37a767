/*
 * Chooses ImportItem for a VersionDocument whose ImportedAt equals DateTime.MaxValue, and
 * OtherItem for anything else, including null or other item types.
 */
using ObreLix.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObreLix.Resources.TemplateSelectors
{
    public class FileDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImportItem { get; set; }
        public DataTemplate OtherItem { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The as cast gives null for items that are not a VersionDocument, so they fall
            // through to OtherItem.
            var doc = item as VersionDocument;
            if (doc != null && doc.ImportedAt == DateTime.MaxValue)
            {
                return ImportItem;
            }

            return OtherItem;
        }
    }
}
