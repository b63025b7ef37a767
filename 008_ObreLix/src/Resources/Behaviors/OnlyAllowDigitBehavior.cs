using Microsoft.Xaml.Behaviors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreLix.Resources.Behaviors
{
    /// <summary>
    /// Lets only digits, '-' and '.' into a multi-line text box. The sign and decimal rules apply
    /// to its last line.
    /// </summary>
    public class OnlyAllowDigitBehavior : Behavior<TextBox>
    {
        private const string NEGATIVE_SIGN = "-";
        private const string DECIMAL_SEPARATOR = ".";
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
        }

        private static bool IsTextAllowed(string text)
        {
            return text.All(c => char.IsDigit(c) || c == NEGATIVE_SIGN.FirstOrDefault() || c == DECIMAL_SEPARATOR.FirstOrDefault());
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isHandled = true;
            if (sender is TextBox textbox)
            {
                // Right after a newline the last value is empty, which lets both '-' and '.' in.
                string lastEnteredValue = string.Empty;
                if (!textbox.Text.EndsWith(Environment.NewLine))
                {
                    var textLines = textbox.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    lastEnteredValue = textLines.LastOrDefault();
                }

                if (IsTextAllowed(e.Text))
                {
                    isHandled = false;
                }

                if (!isHandled && e.Text == NEGATIVE_SIGN)
                {
                    isHandled = !IsCorrectNegativeInput(lastEnteredValue, textbox.CaretIndex);
                }

                if (!isHandled && e.Text == DECIMAL_SEPARATOR)
                {
                    isHandled = !IsCorrectDecimalInput(lastEnteredValue);
                }
            }

            e.Handled = isHandled;
        }

        /// <summary>
        /// Returns true to let the sign in (the caller blocks it on false): on an empty line, or at
        /// caret 0 when the line has no '-' yet.
        /// </summary>
        private bool IsCorrectNegativeInput(string text, int caretIndex)
        {
            bool isHandled = true;
            if (!string.IsNullOrWhiteSpace(text))
            {
                isHandled = false;
            }

            //Negative sign can only be entered at the start of all numbers
            if (caretIndex == 0)
            {
                if (string.IsNullOrWhiteSpace(text) || !text.Contains(NEGATIVE_SIGN))
                {
                    isHandled = true;
                }
            }

            return isHandled;
        }

        /// <summary>
        /// Returns true to let the separator in (the caller blocks it on false): on an empty line or
        /// one that has no '.' yet.
        /// </summary>
        private bool IsCorrectDecimalInput(string text)
        {
            bool isHandled = true;
            if (!string.IsNullOrWhiteSpace(text))
            {
                //if decimal already exists, don't let the user enter it one more
                if (text.Count(t => t == DECIMAL_SEPARATOR.FirstOrDefault()) != 0)
                {
                    isHandled = false;
                }
            }

            return isHandled;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
            base.OnDetaching();
        }
    }
}
