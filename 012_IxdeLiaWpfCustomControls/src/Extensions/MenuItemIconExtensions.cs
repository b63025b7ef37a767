using System;
using System.Windows;
using System.Windows.Controls;
using IxdeLia.Wpf.Common;
using IxdeLia.Wpf.Common.Extensions;

namespace IxdeLia.Wpf.CustomControls.Extensions
{
    /// <summary>
    /// Icon behavior for <see cref="MenuItem"/> to add icon without <see cref="System.Windows.Controls.Image"/> control.
    /// </summary>
    public class MenuItemIconExtensions
    {
        /// <summary>
        /// The Icon dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.RegisterAttached("Icon", typeof(IconGlyph), typeof(MenuItemIconExtensions), new UIPropertyMetadata(IconGlyph.None, OnIsExternalChanged));

        /// <summary>
        /// Getter for Icon dependency property.
        /// </summary>
        /// <param name="obj">Object which is being checked for value.</param>
        /// <returns>IconGlyph instance.</returns>

        public static IconGlyph GetIcon(DependencyObject obj)
        {
            return (IconGlyph)obj.GetValue(IconProperty);
        }

        /// <summary>
        /// Setter for Icon dependency property.
        /// </summary>
        /// <param name="obj">Object which is being checked for value.</param>

        /// <param name="value">Value which has to be set.</param>
        public static void SetIcon(DependencyObject obj, IconGlyph value)
        {
            obj.SetValue(IconProperty, value);
        }

        /// <summary>
        /// Event on Icon dependency property changed.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="args">Event arguments.</param>
        private static void OnIsExternalChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                // Only MenuItem owners get an icon; setting the property on any other element is
                // stored but has no visible effect.
                if (sender is MenuItem menuItem)
                {
                    if (args.NewValue is IconGlyph icon)
                    {
                        // Changing back to None leaves any icon already assigned in place; it is
                        // not cleared.
                        if (icon == IconGlyph.None)
                        {
                            return;
                        }

                        // A new GlyphIcon is created on every change, replacing whatever Icon the
                        // menu item held before.
                        menuItem.Icon = new GlyphIcon()
                        {
                            Glyph = icon,
                        };
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged rather than rethrown, so a failing icon never breaks menu
                // construction; the logger may be absent.
                Services.GetLogger.Invoke()?.Error(nameof(OnIsExternalChanged), exception);
            }
        }
    }
}
