using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace IxdeLia.SuralinkIntegration.Extensions
{
    /// <summary>
    /// Helpers for searching, binding lists and styling the window.
    /// </summary>
    public static class SuralinkExtensions
    {
        private const int GwlStyle = -16;
        private const int WsMaximizeBox = 0x10000;
        private const int WsMinimizeBox = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Case-insensitive Contains; a null text contains nothing, a null term is contained in any text.
        /// </summary>
        public static bool ContainsIgnoreCase(this string text, string searchTerm)
        {
            return text != null && text.Contains(searchTerm ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public static ObservableCollection<T> ToObservable<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        /// <summary>
        /// Clears the minimize and maximize boxes from the window style; needs the native handle.
        /// </summary>
        public static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            SetWindowLong(handle, GwlStyle, GetWindowLong(handle, GwlStyle) & ~WsMaximizeBox & ~WsMinimizeBox);
        }

        /// <summary>
        /// Paints the area uncovered while resizing in the window's background color instead of black.
        /// </summary>
        public static void SetBackgroundColorOnResize(this Window window)
        {
            var source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            if (source?.CompositionTarget != null && window.Background is SolidColorBrush brush)
            {
                source.CompositionTarget.BackgroundColor = brush.Color;
            }
        }
    }
}
