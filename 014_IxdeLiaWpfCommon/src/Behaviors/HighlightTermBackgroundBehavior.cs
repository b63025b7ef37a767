/*
 * Attached properties that show a TextBlock's text as a series of Runs, giving each
 * case-insensitive occurrence of a search term the brush held in BackgroundBrush. A change to Text
 * or TermToBeHighlighted calls OnTextChanged, which empties the TextBlock and rebuilds its Inlines
 * from both current values, so the two can be set in either order. The text is split around the
 * term. Each part equal to the term, ignoring case, gets the brush, and every other part gets no
 * background. BringIntoFocus works on its own, bringing a Grid into view when its value changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxdeLia.Wpf.Common.Behaviors
{
    public class HighlightTermBackgroundBehavior
    {
        /// <summary>
        /// The brush is read only while Runs are being built and has no change callback, so a new
        /// brush takes effect only when Text or the term next changes.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.RegisterAttached(
            "BackgroundBrush", typeof(Brush), typeof(HighlightTermBackgroundBehavior));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(HighlightTermBackgroundBehavior),
                new FrameworkPropertyMetadata("", OnTextChanged));

        public static readonly DependencyProperty TermToBeHighlightedProperty =
            DependencyProperty.RegisterAttached("TermToBeHighlighted", typeof(string),
                typeof(HighlightTermBackgroundBehavior), new FrameworkPropertyMetadata("", OnTextChanged));

        public static readonly DependencyProperty BringIntoFocusProperty =
            DependencyProperty.RegisterAttached("BringIntoFocus", typeof(bool),
                typeof(HighlightTermBackgroundBehavior), new FrameworkPropertyMetadata(false, OnHighlightChange));

        /// <summary>
        /// Runs on every change of BringIntoFocus, including a change to false, and does nothing
        /// unless the element is a Grid.
        /// </summary>
        private static void OnHighlightChange(DependencyObject d, DependencyPropertyChangedEventArgs baseValue)
        {
            if (d is Grid grid)
            {
                grid.BringIntoView();
            }
        }

        public static Brush GetBackgroundBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(BackgroundBrushProperty);
        }

        public static void SetBackgroundBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(BackgroundBrushProperty, value);
        }

        public static string GetText(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement.GetValue(TextProperty);
        }

        public static void SetText(FrameworkElement frameworkElement, string value)
        {
            frameworkElement.SetValue(TextProperty, value);
        }
        
        public static string GetTermToBeHighlighted(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement.GetValue(TermToBeHighlightedProperty);
        }

        public static void SetTermToBeHighlighted(FrameworkElement frameworkElement, string value)
        {
            frameworkElement.SetValue(TermToBeHighlightedProperty, value);
        }

        public static bool GetBringIntoFocus(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(BringIntoFocusProperty);
        }

        public static void SetBringIntoFocus(FrameworkElement frameworkElement, bool value)
        {
            frameworkElement.SetValue(BringIntoFocusProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Other element types store the values, but nothing is rendered for them.
            if (d is TextBlock textBlock)
            {
                SetTextBlockTextAndHighlightTerm(textBlock, GetText(textBlock), GetTermToBeHighlighted(textBlock));
            }
        }

        private static void SetTextBlockTextAndHighlightTerm(TextBlock textBlock, string text, string termToBeHighlighted)
        {
            // Resetting Text discards the Runs from the previous rebuild, so parts are not added a
            // second time.
            textBlock.Text = string.Empty;
            
            if (TextIsEmpty(text))
            {
                return;
            }

            if (TextIsNotContainingTermToBeHighlighted(text, termToBeHighlighted))
            {
                AddPartToTextBlock(textBlock, text);
                return;
            }

            var textParts = SplitTextIntoTermAndNotTermParts(text, termToBeHighlighted);
            
            foreach (var textPart in textParts)
            {
                AddPartToTextBlockAndHighlightIfNecessary(textBlock, termToBeHighlighted, textPart);
            }
        }

        private static bool TextIsEmpty(string text) => string.IsNullOrEmpty(text);

        /// <summary>
        /// Both strings are lowercased, so the check ignores case; a null term sends the whole text
        /// in as one plain Run.
        /// </summary>
        private static bool TextIsNotContainingTermToBeHighlighted(string text, string termToBeHighlighted)
            => termToBeHighlighted == null
               || !text.ToLowerInvariant().Contains(termToBeHighlighted.ToLowerInvariant());

        private static void AddPartToTextBlockAndHighlightIfNecessary(TextBlock textBlock,
            string termToBeHighlighted, string textPart)
        {
            // Split keeps the text's own casing, so both sides are lowercased before comparing;
            // e.g. text "Hello hello" with term "HELLO" gives parts "Hello", " " and "hello", and
            // the first and last are highlighted.
            if (textPart.ToLowerInvariant() == termToBeHighlighted.ToLowerInvariant())
            {
                AddHighlightedPartToTextBlock(textBlock, textPart);
                return;
            }

            AddPartToTextBlock(textBlock, textPart);
        }

        private static void AddPartToTextBlock(TextBlock textBlock, string part)
        {
            textBlock.Inlines.Add(new Run
            {
                Text = part,
                Background = null
            });
        }

        private static void AddHighlightedPartToTextBlock(TextBlock textBlock, string part)
        {
            textBlock.Inlines.Add(new Run
            {
                Text = part,
                Background = GetBackgroundBrush(textBlock)
            });
        }

        private static List<string> SplitTextIntoTermAndNotTermParts(string text, string term)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new List<string> {string.Empty};
            }
            
            // Escape makes characters such as '.' or '(' in the term match literally, and the
            // capturing group keeps each match in the result between the other parts. Split yields
            // empty strings when a match begins or ends the text or when two matches touch, and
            // the Where removes them.
            return Regex.Split(text, "(" + Regex.Escape(term) + ")", RegexOptions.IgnoreCase)
                .Where(p => p != string.Empty).ToList();
        }
    }
}
