/*
 * Caps a Grid's MaxWidth and MaxHeight at MaxPercentage of the monitor its window is on, in
 * device-independent units. The caps are recomputed when the grid loads and whenever Windows
 * display settings change. The WinForms Screen supplies pixel bounds, and the window's composition
 * transform supplies the DPI scale.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;

namespace ObreLix.Resources.Behaviors
{
    internal class GridMaxHeightWidthBehavior : Behavior<Grid>
    {
        /// <summary>
        /// A fraction, not a percent: 0.9 means 90% of the screen. Left at 0, both maxima become 0.
        /// </summary>
        public double MaxPercentage { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            // SystemEvents is static, so this subscription keeps the behavior reachable until
            // OnDetaching removes it.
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
            // Null before the grid is in a window, in which case the maxima are left unchanged.
            Window window = Window.GetWindow(AssociatedObject);
            if (window != null)
            {
                WindowInteropHelper interopHelper = new WindowInteropHelper(window);
                if (interopHelper != null)
                {
                    Screen screen = Screen.FromHandle(interopHelper.Handle);
                    var presentationSource = System.Windows.PresentationSource.FromVisual(window);

                    if (screen != null && presentationSource != null && presentationSource.CompositionTarget != null)
                    {
                        var transformToDevice = presentationSource.CompositionTarget.TransformToDevice;
                        // M22 is the vertical DPI scale, and it is applied to width too. A
                        // 2560x1440 pixel screen at 1.5 is 1706.67x960 units, so MaxPercentage 0.9
                        // gives MaxWidth 1536 and MaxHeight 864.
                        double dpiRatio = transformToDevice.M22;
                        double currentMonitorHeight = screen.Bounds.Height / dpiRatio;
                        double currentMonitorWidth = screen.Bounds.Width / dpiRatio;

                        AssociatedObject.MaxWidth = currentMonitorWidth * MaxPercentage;
                        AssociatedObject.MaxHeight = currentMonitorHeight * MaxPercentage;
                    }

                }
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
