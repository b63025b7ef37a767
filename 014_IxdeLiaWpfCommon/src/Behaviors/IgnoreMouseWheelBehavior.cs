/*
 * Keeps a UIElement from acting on mouse wheel input itself while still passing the wheel on to
 * the element's ancestors.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxdeLia.Wpf.Common.Behaviors
{
    public sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Setting Handled on the preview also marks the paired MouseWheel event handled,
                // so elements inside this one never act on it.
                e.Handled = true;

                // A fresh, unhandled MouseWheel with the same device, timestamp and delta is
                // raised from this element and bubbles up to its ancestors in place of the
                // suppressed one.
                var previewArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent
                };

                AssociatedObject.RaiseEvent(previewArgs);
            }
            catch (System.Exception exception)
            {
                Services.GetLogger()?.Error(nameof(AssociatedObject_PreviewMouseWheel), exception);
            }
        }
    }
}
