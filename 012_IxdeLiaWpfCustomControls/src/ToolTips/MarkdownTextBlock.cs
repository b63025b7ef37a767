/*
 * TextBlock that rebuilds its Inlines from the MarkDown string through MarkdownParser whenever
 * that property changes, and wraps text by default.
 */
using System.Windows;
using System.Windows.Controls;
using IxdeLia.Wpf.Common.Helpers;

namespace IxdeLia.Wpf.CustomControls.ToolTips
{
    public class MarkdownTextBlock : TextBlock
    {
        public static readonly DependencyProperty MarkDownProperty = DependencyProperty.Register(
            nameof(MarkDown), typeof(string), typeof(MarkdownTextBlock),
            new PropertyMetadata(null, MarkdownChanged));

        public MarkdownTextBlock()
        {
            // Set as a local value, which outranks style setters, so a style cannot turn wrapping
            // off; only setting TextWrapping on the instance can.
            TextWrapping = TextWrapping.Wrap;
        }

        private static void MarkdownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                if (!(d is MarkdownTextBlock textBlock))
                {
                    return;
                }

                // Cleared first, so each change replaces the content instead of appending to it;
                // the work runs inside ExceptionWrapper.Wrap under this callback's name.
                textBlock.Inlines.Clear();

                // Apply to Inline content of MarkdownData
                textBlock.Inlines.AddRange(new MarkdownParser().Parse(textBlock.MarkDown));
            }, nameof(MarkdownChanged));
        }

        // Using a DependencyProperty as the backing store for MarkDown.  This enables animation, styling, binding, etc...
        public string MarkDown
        {
            get => (string)GetValue(MarkDownProperty);
            set => SetValue(MarkDownProperty, value);
        }
    }
}
