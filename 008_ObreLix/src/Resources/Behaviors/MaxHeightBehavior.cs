/*
 * Caps a ListBox's MaxHeight at MaxHeightPercentage of the height of the monitor its window is on,
 * in device-independent units. The cap is recomputed when the list loads and when Windows display
 * settings change.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;

namespace ObreLix.Resources.Behaviors
{
    /// <summary>
    /// ListBox is fully qualified because System.Windows.Forms, imported for Screen, also defines
    /// one.
    /// </summary>
    internal class MaxHeightBehavior : Behavior<System.Windows.Controls.ListBox>
    {
        /// <summary>
        /// A fraction of the monitor height, for example 0.5 for half.
        /// </summary>
        public double MaxHeightPercentage { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += ScaleWindowOnDisplaySettingChanged;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            ScaleWindow();
        }

        private void ScaleWindowOnDisplaySettingChanged(object? sender, EventArgs e)
        {
            ScaleWindow();
        }

        private void ScaleWindow()
        {
            // Does nothing when the list is not inside a window, like the grid behavior.
            Window window = Window.GetWindow(AssociatedObject);
            if (window == null)
            {
                return;
            }
            WindowInteropHelper interopHelper = new WindowInteropHelper(window);
            // Screen.FromHandle picks the monitor holding the largest part of the window. Moving
            // the window to another monitor therefore updates the cap only on the next load or
            // display-settings change.
            Screen screen = Screen.FromHandle(interopHelper.Handle);
            var presentationSource = System.Windows.PresentationSource.FromVisual(window);
            if (presentationSource != null && presentationSource.CompositionTarget != null)
            {
                var transformToDevice = presentationSource.CompositionTarget.TransformToDevice;
                // Pixels are divided by the vertical DPI scale: 1080 pixels at 1.25 is 864 units,
                // and MaxHeightPercentage 0.5 then sets MaxHeight to 432.
                double dpiRatio = transformToDevice.M22;
                double currentMonitorHeight = screen.Bounds.Height / dpiRatio;
                AssociatedObject.MaxHeight = currentMonitorHeight * MaxHeightPercentage;
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= ScaleWindowOnDisplaySettingChanged;
            base.OnDetaching();
        }

    }
}
