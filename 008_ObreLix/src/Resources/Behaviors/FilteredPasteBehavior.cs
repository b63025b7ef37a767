/*
 * Replaces the TextBox's paste command with a filtered one. Clipboard lines that parse as decimals
 * are reformatted and appended as new lines after the current text, and other lines are dropped.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreLix.Resources.Behaviors
{
    public class FilteredPasteBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// FormatNumber picks between these two formats. "N" adds group separators and default
        /// decimals ("1234.5" gives "1,234.50" in en-US). "E2" is scientific with two decimals
        /// ("12345678901" gives "1.23E+010").
        /// </summary>
        private const string NUMBER_FORMAT = "E2";
        private const string DEFAULT_NUMBER_FORMAT = "N";

        protected override void OnAttached()
        {
            AssociatedObject.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteCommand_Executed));
        }

        private void PasteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only text clipboards are handled; otherwise e.Handled stays false.
            if (Clipboard.ContainsText())
            {
                string clipboardValue = GetClipboardString();
                if (sender is TextBox textBox)
                {
                    textBox.Text = CreateNewComputationValue(textBox.Text, clipboardValue);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Splits on Environment.NewLine, dropping empty lines, and parses each line with the
        /// current culture. The result starts with a newline and ends each kept line with one:
        /// "12", "abc", "3" gives "\r\n12.00\r\n3.00\r\n" in en-US. If no line parses, the result
        /// is a single newline.
        /// </summary>
        private string GetClipboardString()
        {
            var clipboardLines = Clipboard.GetText().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            string formattedClipboardValue = Environment.NewLine;
            foreach (var line in clipboardLines)
            {
                if (decimal.TryParse(line, out var value))
                {
                    // The raw clipboard length, including signs, separators and spaces, decides
                    // the format.
                    var convertedValue = FormatNumber(value, line.ToString().Length);
                    formattedClipboardValue += convertedValue + Environment.NewLine;
                }
            }

            return formattedClipboardValue;
        }

        /// <summary>
        /// TrimEnd strips all trailing whitespace, and a blank box also loses the pasted text's
        /// leading newline. "5\r\n" plus "\r\n7.00\r\n" gives "5\r\n7.00\r\n".
        /// </summary>
        private string CreateNewComputationValue(string currentValue, string clipboardValue)
        {
            if (currentValue.EndsWith(Environment.NewLine))
            {
                currentValue = currentValue.TrimEnd();
            }

            if (string.IsNullOrWhiteSpace(currentValue))
            {
                clipboardValue = clipboardValue.TrimStart();
            }
            return currentValue + clipboardValue;

        }

        private string FormatNumber(decimal value, int length)
        {
            string numberFormat = DEFAULT_NUMBER_FORMAT;
            if (length > 10)
            {
                numberFormat = NUMBER_FORMAT;
            }

            return value.ToString(numberFormat, CultureInfo.CurrentCulture);
        }
    }
}
