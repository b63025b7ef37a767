/*
 * Restricts a TextBox to digit characters. Typed text and pasted strings both go through
 * IsTextAllowed; a rejected keystroke is marked handled and a rejected paste is cancelled. Text
 * set by code or binding raises neither event and is not checked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxdeLia.Wpf.Common.Behaviors
{
    public class OnlyAllowDigitBehavior : Behavior<TextBox>
    {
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
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    if (!IsTextAllowed((string)e.DataObject.GetData(typeof(string))))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    // A paste with no string form is cancelled outright.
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
            // char.IsDigit accepts any Unicode decimal digit, not just 0-9, and rejects signs,
            // separators and spaces, so "12a" or "-1" fails. All is true for an empty string, so
            // an empty paste is allowed.
            return text.All(c => char.IsDigit(c));
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = !IsTextAllowed(e.Text);
            }
            catch (Exception exception)
            {
                Services.GetLogger()?.Error(nameof(AssociatedObject_PreviewTextInput), exception);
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
