/*
 * Registers an IconGlyph attached property with a default of IconGlyph.None, so any element can
 * carry a glyph choice; the static accessor pair lets XAML set and read it.
 */
using System.Windows;

namespace IxdeLia.Wpf.Common.Extensions
{
    public class IconButtonExtensions
    {
        /// <summary>
        /// Attached property for <see cref="IconGlyph"/> 
        /// </summary>
        public static readonly DependencyProperty IconGlyphProperty =
            DependencyProperty.RegisterAttached("IconGlyph", typeof(IconGlyph), typeof(IconButtonExtensions), new UIPropertyMetadata(IconGlyph.None));

        /// <summary>
        /// The cast holds because the registration's value type only admits IconGlyph values.
        /// </summary>
        public static IconGlyph GetIconGlyph(DependencyObject obj)
        {
            return (IconGlyph)obj.GetValue(IconGlyphProperty);
        }
        public static void SetIconGlyph(DependencyObject obj, IconGlyph value)
        {
            obj.SetValue(IconGlyphProperty, value);
        }
    }
}
