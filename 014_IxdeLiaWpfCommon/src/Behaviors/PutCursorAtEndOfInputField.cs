/*
 * Moves the caret of a TextBox to the end of its text whenever the box gains focus; other element
 * types are left alone.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace IxdeLia.Wpf.Common.Behaviors
{
    public class PutCursorAtEndOfInputField : Behavior<UIElement>
    {
        private TextBox _textBox;

        protected override void OnAttached()
        {
            base.OnAttached();
            _textBox = AssociatedObject as TextBox;

            if (_textBox == null)
            {
                return;
            }

            _textBox.GotFocus += TextBoxGotFocus;
        }

        protected override void OnDetaching()
        {
            if (_textBox == null)
            {
                return;
            }

            _textBox.GotFocus -= TextBoxGotFocus;

            base.OnDetaching();
        }

        private void TextBoxGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // The text length is the index just past the last character, e.g. 3 for "abc".
            _textBox.CaretIndex = _textBox.Text.Length;
        }
    }
}
