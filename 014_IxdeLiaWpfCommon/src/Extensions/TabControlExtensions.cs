/*
 * Registers three attached properties that hold values for whatever reads them: CustomItems, an
 * untyped object; HeaderAreaBackground, a Brush; and HeaderAreaPadding, a Thickness. None of them
 * registers a change callback.
 */
using System.Windows;
using System.Windows.Media;

namespace IxdeLia.Wpf.Common.Extensions
{
    public class TabControlExtensions
    {
        /// <summary>
        /// Attached property for <see cref="CustomItems"/> 
        /// </summary>
        public static readonly DependencyProperty CustomItemsProperty =
            DependencyProperty.RegisterAttached("CustomItems", typeof(object), typeof(TabControlExtensions));

        /// <summary>
        /// CustomItems has no metadata, so it reads as null until set. Because it is typed object,
        /// it accepts a single item or a collection alike.
        /// </summary>
        public static object GetCustomItems(DependencyObject obj)
        {
            return obj.GetValue(CustomItemsProperty);
        }
        public static void SetCustomItems(DependencyObject obj, object value)
        {
            obj.SetValue(CustomItemsProperty, value);
        }

        /// <summary>
        /// Attached property for <see cref="HeaderAreaBackground"/> 
        /// </summary>
        public static readonly DependencyProperty HeaderAreaBackgroundProperty =
            DependencyProperty.RegisterAttached("HeaderAreaBackground", typeof(Brush), typeof(TabControlExtensions), new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// An unset HeaderAreaBackground reads as the shared Brushes.Transparent instance, not
        /// null.
        /// </summary>
        public static Brush GetHeaderAreaBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(HeaderAreaBackgroundProperty);
        }
        public static void SetHeaderAreaBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(HeaderAreaBackgroundProperty, value);
        }

        /// <summary>
        /// Attached property for <see cref="HeaderAreaPadding"/> 
        /// </summary>
        public static readonly DependencyProperty HeaderAreaPaddingProperty =
            DependencyProperty.RegisterAttached("HeaderAreaPadding", typeof(Thickness), typeof(TabControlExtensions), new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// An unset HeaderAreaPadding reads as default(Thickness), with all four sides at 0.
        /// Because Thickness is a struct it never reads as null, so the unboxing cast cannot fail.
        /// </summary>
        public static Thickness GetHeaderAreaPadding(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(HeaderAreaPaddingProperty);
        }
        public static void SetHeaderAreaPadding(DependencyObject obj, Thickness value)
        {
            obj.SetValue(HeaderAreaPaddingProperty, value);
        }
    }
}
