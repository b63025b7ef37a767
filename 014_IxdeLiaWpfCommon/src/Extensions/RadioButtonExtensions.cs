/*
 * Registers two attached properties that an element can carry: SubText, a string that defaults to
 * null, and Color, which despite its name holds a Brush.
 */
using System.Windows;
using System.Windows.Media;

namespace IxdeLia.Wpf.Common.Extensions
{
    public class RadioButtonExtensions
    {
        /// <summary>
        /// Attached property for <see cref="SubText"/> 
        /// </summary>
        public static readonly DependencyProperty SubTextProperty =
             DependencyProperty.RegisterAttached("SubText", typeof(string), typeof(RadioButtonExtensions), new PropertyMetadata(null));

        /// <summary>
        /// Neither property registers a change callback, so setting one does nothing by itself
        /// until something reads it.
        /// </summary>
        public static string GetSubText(DependencyObject obj)
        {
            return (string)obj.GetValue(SubTextProperty);
        }
        public static void SetSubText(DependencyObject obj, string value)
        {
            obj.SetValue(SubTextProperty, value);
        }

        /// <summary>
        /// Attached property for <see cref="Color"/> 
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.RegisterAttached("Color", typeof(Brush), typeof(RadioButtonExtensions));

        /// <summary>
        /// Color is registered without metadata, so reading it from an element where it was never
        /// set gives null rather than a brush.
        /// </summary>
        public static Brush GetColor(DependencyObject obj)
        {
            return (Brush)obj.GetValue(ColorProperty);
        }
        public static void SetColor(DependencyObject obj, Brush value)
        {
            obj.SetValue(ColorProperty, value);
        }
    }
}
