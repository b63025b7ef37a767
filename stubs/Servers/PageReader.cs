// Shared by the Azure OCR stand-ins (Computer Vision Read/OCR, Document Intelligence): reads the words of
// a posted PDF from its text layer (PdfPig) and of image pages or posted images through Debian's tesseract.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;

namespace Servers
{
    /// <summary>
    /// One recognised word; the box has its origin at the page's top left, in the page's unit.
    /// </summary>
    public record OcrWord(string Text, double Left, double Top, double Right, double Bottom, double Confidence);

    /// <summary>
    /// Words that stand on one row without a wide gap between them.
    /// </summary>
    public record OcrLine(List<OcrWord> Words)
    {
        public string Text => string.Join(" ", Words.Select(w => w.Text));

        public double Left => Words.Min(w => w.Left);

        public double Top => Words.Min(w => w.Top);

        public double Right => Words.Max(w => w.Right);

        public double Bottom => Words.Max(w => w.Bottom);
    }

    public record OcrPage(int Number, double Width, double Height, string Unit, List<OcrLine> Lines)
    {
        /// <summary>
        /// Lines grouped by rows: lines whose vertical middles lie within each other's height.
        /// </summary>
        public List<List<OcrLine>> Rows()
        {
            var rows = new List<List<OcrLine>>();
            foreach (var line in Lines.OrderBy(l => l.Top))
            {
                var row = rows.LastOrDefault();
                if (row != null && Math.Abs(Middle(row[0]) - Middle(line)) < (row[0].Bottom - row[0].Top) / 2)
                {
                    row.Add(line);
                }
                else
                {
                    rows.Add(new List<OcrLine> { line });
                }
            }
            rows.ForEach(r => r.Sort((a, b) => a.Left.CompareTo(b.Left)));
            return rows;
        }

        private static double Middle(OcrLine line) => (line.Top + line.Bottom) / 2;
    }

    /// <summary>
    /// A run of at least two rows with the same number (two or more) of lines, read as a table.
    /// </summary>
    public record OcrTable(int PageNumber, List<List<OcrLine>> Rows);

    public static class PageReader
    {
        private const int RenderDpi = 200;

        /// <summary>
        /// Reads a PDF (inch units) or an image (pixel units). Throws FormatException for other data.
        /// </summary>
        public static List<OcrPage> Read(byte[] data)
        {
            if (data.Length > 4 && data[0] == '%' && data[1] == 'P' && data[2] == 'D' && data[3] == 'F')
            {
                return ReadPdf(data);
            }
            if (!IsImage(data))
            {
                throw new FormatException("Input data is not a valid image or PDF.");
            }
            string image = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(image, data);
                var (words, width, height) = Tesseract(image, 1);
                return new List<OcrPage> { new OcrPage(1, width, height, "pixel", BuildLines(words)) };
            }
            finally
            {
                File.Delete(image);
            }
        }

        public static bool IsImage(byte[] d) =>
            d.Length > 4 && ((d[0] == 0xFF && d[1] == 0xD8) || (d[0] == 0x89 && d[1] == 'P') || (d[0] == 'B' && d[1] == 'M')
                || (d[0] == 'G' && d[1] == 'I') || (d[0] == 'I' && d[1] == 'I') || (d[0] == 'M' && d[1] == 'M'));

        private static List<OcrPage> ReadPdf(byte[] data)
        {
            var pages = new List<OcrPage>();
            string pdf = null;
            try
            {
                using var document = PdfDocument.Open(data);
                foreach (var page in document.GetPages())
                {
                    double width = page.Width / 72.0, height = page.Height / 72.0;
                    var words = page.GetWords()
                        .Where(w => !string.IsNullOrWhiteSpace(w.Text))
                        .Select(w => new OcrWord(w.Text, w.BoundingBox.Left / 72.0, height - w.BoundingBox.Top / 72.0,
                            w.BoundingBox.Right / 72.0, height - w.BoundingBox.Bottom / 72.0, 1.0))
                        .ToList();
                    // A page without a text layer but with images is a scan: it is rendered and read by tesseract.
                    if (words.Count == 0 && page.GetImages().Any())
                    {
                        pdf ??= Path.GetTempFileName();
                        if (new FileInfo(pdf).Length == 0)
                        {
                            File.WriteAllBytes(pdf, data);
                        }
                        words = ReadScannedPage(pdf, page.Number);
                    }
                    pages.Add(new OcrPage(page.Number, Math.Round(width, 4), Math.Round(height, 4), "inch", BuildLines(words)));
                }
            }
            catch (Exception e) when (e is not FormatException && e is not InvalidOperationException)
            {
                throw new FormatException("The PDF could not be read: " + e.Message, e);
            }
            finally
            {
                if (pdf != null)
                {
                    File.Delete(pdf);
                }
            }
            return pages;
        }

        private static List<OcrWord> ReadScannedPage(string pdf, int pageNumber)
        {
            string prefix = pdf + "-p" + pageNumber;
            Run("pdftoppm", "-r", RenderDpi.ToString(CultureInfo.InvariantCulture), "-f", pageNumber.ToString(CultureInfo.InvariantCulture),
                "-l", pageNumber.ToString(CultureInfo.InvariantCulture), "-singlefile", "-png", pdf, prefix);
            try
            {
                return Tesseract(prefix + ".png", 1.0 / RenderDpi).Words;
            }
            finally
            {
                File.Delete(prefix + ".png");
            }
        }

        /// <summary>
        /// Runs tesseract's TSV output; boxes and page size are scaled by the given factor.
        /// </summary>
        private static (List<OcrWord> Words, double Width, double Height) Tesseract(string image, double scale)
        {
            var words = new List<OcrWord>();
            double width = 0, height = 0;
            foreach (var row in Run("tesseract", image, "stdout", "tsv").Split('\n').Skip(1).Select(l => l.TrimEnd('\r').Split('\t')))
            {
                if (row.Length < 12)
                {
                    continue;
                }
                double[] box = row[6..10].Select(v => double.Parse(v, CultureInfo.InvariantCulture) * scale).ToArray();
                if (row[0] == "1")
                {
                    (width, height) = (box[2], box[3]);
                }
                else if (row[0] == "5" && !string.IsNullOrWhiteSpace(row[11]))
                {
                    double confidence = Math.Clamp(double.Parse(row[10], CultureInfo.InvariantCulture) / 100, 0, 1);
                    words.Add(new OcrWord(row[11].Trim(), box[0], box[1], box[0] + box[2], box[1] + box[3], Math.Round(confidence, 3)));
                }
            }
            return (words, width, height);
        }

        private static string Run(string program, params string[] arguments)
        {
            var info = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
            arguments.ToList().ForEach(info.ArgumentList.Add);
            using var process = Process.Start(info);
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"{program} failed: {error.Result}");
            }
            return output;
        }

        /// <summary>
        /// Groups words into lines: same row (overlapping middles), reading order left to right, and a
        /// new line wherever the gap to the next word is wider than twice the line height.
        /// </summary>
        public static List<OcrLine> BuildLines(List<OcrWord> words)
        {
            var lines = new List<OcrLine>();
            var rows = new List<List<OcrWord>>();
            foreach (var word in words.OrderBy(w => w.Top))
            {
                var row = rows.FirstOrDefault(r => Math.Abs((r[0].Top + r[0].Bottom) / 2 - (word.Top + word.Bottom) / 2) < (r[0].Bottom - r[0].Top) / 2);
                if (row == null)
                {
                    rows.Add(row = new List<OcrWord>());
                }
                row.Add(word);
            }
            foreach (var row in rows)
            {
                OcrLine current = null;
                foreach (var word in row.OrderBy(w => w.Left))
                {
                    if (current == null || word.Left - current.Right > 2 * (current.Bottom - current.Top))
                    {
                        lines.Add(current = new OcrLine(new List<OcrWord>()));
                    }
                    current.Words.Add(word);
                }
            }
            return lines.OrderBy(l => l.Top).ThenBy(l => l.Left).ToList();
        }

        public static List<OcrTable> FindTables(OcrPage page)
        {
            var tables = new List<OcrTable>();
            List<List<OcrLine>> run = new();
            foreach (var row in page.Rows().Append(new List<OcrLine>()))
            {
                if (row.Count >= 2 && (run.Count == 0 || run[0].Count == row.Count))
                {
                    run.Add(row);
                    continue;
                }
                if (run.Count >= 2)
                {
                    tables.Add(new OcrTable(page.Number, run));
                }
                run = row.Count >= 2 ? new List<List<OcrLine>> { row } : new List<List<OcrLine>>();
            }
            return tables;
        }

        /// <summary>
        /// Pairs "Label: value" from one line, or a line ending with ':' and the next line on its row.
        /// </summary>
        public static List<(OcrLine Key, OcrLine Value)> FindKeyValues(OcrPage page)
        {
            var pairs = new List<(OcrLine, OcrLine)>();
            foreach (var row in page.Rows())
            {
                for (int i = 0; i < row.Count; i++)
                {
                    var words = row[i].Words;
                    int colon = words.FindIndex(w => w.Text.EndsWith(':'));
                    if (colon >= 0 && colon < words.Count - 1)
                    {
                        pairs.Add((new OcrLine(words.Take(colon + 1).ToList()), new OcrLine(words.Skip(colon + 1).ToList())));
                    }
                    else if (colon == words.Count - 1 && i + 1 < row.Count)
                    {
                        pairs.Add((row[i], row[++i]));
                    }
                }
            }
            return pairs;
        }
    }
}
