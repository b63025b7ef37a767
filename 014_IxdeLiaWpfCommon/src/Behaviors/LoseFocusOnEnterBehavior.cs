/*
 * Takes keyboard focus away from a TextBox when the user presses Enter or Escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxdeLia.Wpf.Common.Behaviors
{
    public class LoseFocusOnEnterBehavior : Behavior<UIElement>
    {
        private TextBox _textBox;

        protected override void OnAttached()
        {
            base.OnAttached();
            // An element that is not a TextBox gets no handler, so the behavior does nothing
            // there.
            _textBox = AssociatedObject as TextBox;

            if (_textBox == null)
            {
                return;
            }

            _textBox.KeyDown += KeyDownHandler;
        }

        protected override void OnDetaching()
        {
            if (_textBox == null)
            {
                return;
            }

            _textBox.KeyDown -= KeyDownHandler;

            base.OnDetaching();
        }

        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    // Keyboard focus is set to no element at all rather than moved to another
                    // control, and both keys act the same way.
                    Keyboard.ClearFocus();
                }
            }
            catch (Exception exception)
            {
                Services.GetLogger()?.Error(nameof(KeyDownHandler), exception);
            }
        }
    }
}
