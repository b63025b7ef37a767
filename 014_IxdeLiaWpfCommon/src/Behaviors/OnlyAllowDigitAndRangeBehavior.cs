/*
 * Restricts a TextBox to digits, whitespace, commas and hyphens, so lists and ranges such as "1-3,
 * 5" can be entered. Typed text and pasted strings both pass through IsTextAllowed. A rejected
 * keystroke is marked handled, and a rejected paste is cancelled.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxdeLia.Wpf.Common.Behaviors
{
    public class OnlyAllowDigitAndRangeBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// The character class allows whitespace, digits, comma and hyphen, one or more of them; in
        /// .NET, \d also matches non-ASCII Unicode decimal digits.
        /// </summary>
        internal static readonly Regex HandleDigitRegex = new Regex("[\\s\\d,-]+");   
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
            DataObject.AddPastingHandler(AssociatedObject, HandlePaste);
        }

        private void HandlePaste(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                // A paste with no string form, e.g. an image, is cancelled outright.
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    if (!IsTextAllowed((string)e.DataObject.GetData(typeof(string))))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand();
                }
            }
            catch (Exception exception)
            {
                Services.GetLogger()?.Error(nameof(HandlePaste), exception);
            }
        }

        private static bool IsTextAllowed(string text)
        {
            var match = HandleDigitRegex.Match(text);
            // Match returns the first run of allowed characters, so equal length means that run
            // starts at index 0 and covers everything. "1a" gives a match of length 1 against a
            // length of 2 and is rejected, and an empty string has no match at all.
            return match.Success && match.Length == text.Length;
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = !IsTextAllowed(e.Text);
            }
            catch (Exception exception)
            {
                Services.GetLogger()?.Error(nameof(HandlePaste), exception);
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
            DataObject.RemovePastingHandler(AssociatedObject, HandlePaste);
            base.OnDetaching();
        }
    }
}
