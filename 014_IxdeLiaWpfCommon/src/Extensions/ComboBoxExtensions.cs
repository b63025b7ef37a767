/*
 * Registers a PlaceholderText string attached property that any element can carry, with a null
 * default. The static getter and setter are the accessor pair that XAML needs to read and write
 * it.
 */
using System.Windows;

namespace IxdeLia.Wpf.Common.Extensions
{
    public class ComboBoxExtensions
    {
        /// <summary>
        /// Attached property for <see cref="PlaceholderText"/> 
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
             DependencyProperty.RegisterAttached("PlaceholderText", typeof(string), typeof(ComboBoxExtensions), new PropertyMetadata(null));

        public static string GetPlaceholderText(DependencyObject obj)
        {
            return (string)obj.GetValue(PlaceholderTextProperty);
        }
        public static void SetPlaceholderText(DependencyObject obj, string value)
        {
            obj.SetValue(PlaceholderTextProperty, value);
        }
    }
}
