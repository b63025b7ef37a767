/*
 * Turns a marked-up string into a TextBlock's inlines. A piece that holds a uri= part followed by
 * a header= part becomes a hyperlink, and every other piece becomes a plain run. Each change
 * rebuilds the inlines from scratch, and clicking a link opens its address through the shell.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxdeLia.Wpf.Common.Extensions
{
    public static class TextBlockExtension
    {
        /// <summary>
        /// Attached property for <see cref="FormattedText"/> 
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockExtension),
                new PropertyMetadata(string.Empty, OnFormattedTextChanged));

        private static readonly string UriKey = "uri";
        private static readonly string HeaderKey = "header";
        /// <summary>
        /// The uri group is greedy, so it takes everything between uri= and the last header= in the
        /// piece, spaces included; the header group takes the rest.
        /// </summary>
        internal static string SubRegexPattern = $"{UriKey}=(?<{UriKey}>.*)" + $"{HeaderKey}=(?<{HeaderKey}>.*)";

        private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue as string;
            try
            {
                if (d is System.Windows.Controls.TextBlock textBlock)
                {
                    // Clearing first makes each new value replace the old content rather than
                    // append to it; a null value leaves the block empty.
                    textBlock.Inlines.Clear();
                    // Splitting on both braces drops them along with empty pieces, so "A {x} B"
                    // yields "A ", "x" and " B".
                    var strArr = (newValue)?.Split(new[] { @"{", @"}" }, StringSplitOptions.RemoveEmptyEntries);
                    if (strArr is null)
                        return;

                    var regexObj = new Regex(SubRegexPattern, RegexOptions.IgnoreCase);
                    foreach (var r in strArr)
                    {
                        // The match is not anchored, and text outside braces is split the same
                        // way, so any piece containing uri= and later header= becomes a link.
                        if (!regexObj.IsMatch(r))
                        {
                            textBlock.Inlines.Add(new Run { Text = r });
                        }
                        else
                        {
                            var match = regexObj.Match(r);
                            // Quote characters are stripped from both groups, but surrounding
                            // spaces are kept.
                            var hText = match.Groups[HeaderKey].Value.Replace("\"", "");
                            var realUrl = match.Groups[UriKey].Value.Replace("\"", "");

                            var hyperLink = new Hyperlink
                            {
                                NavigateUri = new Uri(realUrl),
                                Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x0c, 0x4a, 0x97))
                            };

                            hyperLink.RequestNavigate += (sender, args) =>
                            {
                                try
                                {
                                    Process.Start(new ProcessStartInfo(args.Uri.AbsoluteUri) { UseShellExecute = true });
                                }
                                catch (Exception ex)
                                {
                                    Services.GetLogger()?.Error(nameof(hyperLink.RequestNavigate), ex);
                                }
                            };

                            hyperLink.Inlines.Add(new Run { Text = hText });
                            textBlock.Inlines.Add(hyperLink);
                        }
                    }
                }
            }
            catch
            {
                // Any failure, such as a uri group that is not an absolute address and so makes
                // new Uri throw, surfaces as this ArgumentException without the original
                // exception.
                throw new ArgumentException("Internal Error - define the resource properly.");
            }
        }

        public static string GetFormattedText(DependencyObject obj)
        {
            return (string)obj.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject obj, string value)
        {
            obj.SetValue(FormattedTextProperty, value);
        }
    }
}
