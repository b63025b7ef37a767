/*
 * Loads a .cur file from this assembly's Images resources, named after a CustomCursor value. The
 * markup extension returns it as a WPF cursor, and the static helpers return a WPF or WinForms
 * cursor.
 */
using IxdeLia.Wpf.Common.Helpers;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace IxdeLia.Wpf.Common.Extensions
{
    public class CustomCursorExtension : MarkupExtension
    {
        public CustomCursor Cursor { get; set; }


        public CustomCursorExtension(CustomCursor cursor)
        {
            Cursor = cursor;
        }

        /// <summary>
        /// The cursor is resolved once, when the XAML is loaded, so setting Cursor afterwards does
        /// not change a cursor that was already provided.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetCursor(Cursor);
        }

        public static Cursor GetCursor(CustomCursor cursor)
        {
            // A null resource yields the Arrow cursor. If the lookup throws, ExceptionWrapper logs
            // the exception under the name GetCursor and returns null instead.
            return ExceptionWrapper.Wrap(() =>
            {
                var resource = Application.GetResourceStream(new Uri($"pack://application:,,,/IxdeLia.Wpf.Common;component/Images/{cursor}.cur"));
                if (resource == null)
                    return Cursors.Arrow;
                return new Cursor(resource.Stream);
            });
        }

        public static System.Windows.Forms.Cursor GetFormsCursor(CustomCursor cursor)
        {
            // This uses the same lookup and the same fallbacks as GetCursor, but returns WinForms
            // types.
            return ExceptionWrapper.Wrap(() =>
            {
                var resource = Application.GetResourceStream(new Uri($"pack://application:,,,/IxdeLia.Wpf.Common;component/Images/{cursor}.cur"));
                if (resource == null)
                    return System.Windows.Forms.Cursors.Arrow;
                return new System.Windows.Forms.Cursor(resource.Stream);
            });
        }
    }
}
