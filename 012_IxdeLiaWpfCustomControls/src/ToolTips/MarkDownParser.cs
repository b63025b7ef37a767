/*
 * Turns a small subset of markdown into WPF inlines, one line at a time. A line starting with '# '
 * becomes a bold header followed by a small empty spacer line. Any other line is split on ** and
 * the text between markers is bold. Each line ends with a LineBreak, and the last one is dropped.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxdeLia.Wpf.CustomControls.ToolTips
{
    public class MarkdownParser
    {
        public static readonly int HeaderFontSize = 12;
        public static readonly int HeaderBottomLineSize = 3;

        public static readonly Brush HeaderBrush = new SolidColorBrush(Color.FromRgb(17, 17, 17));
        public static readonly Brush ContentBrush = new SolidColorBrush(Color.FromRgb(67, 67, 67));

        /// <summary>
        /// Parse a text with markdown
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public List<Inline> Parse(string text)
        {
            var inlines = new List<Inline>();

            // CRLF and LF both end a line. Empty text still yields one empty line, so the list
            // always ends with a LineBreak, the removal below is valid, and the result is empty.
            var lines = text.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);

            foreach (var line in lines)
            {
                // Only '#' followed by a space counts; header text is not scanned for ** markers.
                if (line.StartsWith("# "))
                {
                    inlines.AddRange(CreateHeaderRun(line));
                }
                else
                {
                    inlines.AddRange(CreateBoldRuns(line));
                }
                inlines.Add(new LineBreak());
            }

            inlines.RemoveAt(inlines.Count - 1); // Remove last linebreak

            return inlines;
        }

        /// <summary>
        /// Create a header run from a line with the header markdown (#), the rest of the function is for styling
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private List<Inline> CreateHeaderRun(string line)
        {
            var runs = new List<Inline>();

            var text = line.Substring(2); // Remove the '# '

            runs.Add(new Run(text)
            { 
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = HeaderFontSize,
                Foreground = HeaderBrush
            });

            // Together with the break that Parse appends, this puts the empty HeaderBottomLineSize
            // run on its own line between the header and the next line.
            runs.Add(new LineBreak());

            runs.Add(new Run("")
            {
                FontSize = HeaderBottomLineSize
            });

            return runs;
        }

        /// <summary>
        /// Create a bold run, the ** after a word should be removed
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private List<Inline> CreateBoldRuns(string text)
        {
            var runs = new List<Inline>();

            // Odd-indexed pieces are the ones between a pair of markers: 'a **b** c' gives 'a ',
            // 'b' and ' c', and only 'b' is bold.
            var lines = text.Split(new string[] { "**" }, System.StringSplitOptions.None);

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                // Empty pieces are skipped but keep their index, so '**x**' (pieces '', 'x', '')
                // still bolds x; an unmatched marker bolds the rest of the line.
                if (line.Length == 0) continue;

                var run = new Run(line);
                // Plain runs keep the inherited foreground; only bold ones get ContentBrush.
                if (i % 2 != 0)
                {
                    run = new Run(line)
                    {
                        FontWeight = System.Windows.FontWeights.Bold,
                        Foreground = ContentBrush
                    };
                }

                runs.Add(run);
            }

            return runs;
        }
    }
}
