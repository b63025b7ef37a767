// Stand-in for BitMiracle.Docotic.Pdf.HtmlToPdf.HtmlConverter of the BitMiracle.Docotic.Pdf package
// (not served). The real converter drives a downloaded browser, which cannot be had here: this one
// writes the HTML's text (tags dropped, block ends kept as line breaks) onto A4 pages in Courier
// through PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PdfSharp.Pdf;

namespace BitMiracle.Docotic.Pdf.HtmlToPdf
{
    public sealed class HtmlConverter : IDisposable
    {
        private const double PageWidth = 595, PageHeight = 842, Margin = 50, FontSize = 10, Leading = 12;
        private bool disposed;

        private HtmlConverter()
        {
        }

        public static Task<HtmlConverter> CreateAsync()
        {
            return Task.FromResult(new HtmlConverter());
        }

        /// <summary>
        /// Converts the HTML file at the path (or file URL).
        /// </summary>
        public async Task<PdfDocument> CreatePdfAsync(string path)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(HtmlConverter));
            }
            string file = Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : path;
            string html = await File.ReadAllTextAsync(file);
            return new PdfDocument(Write(Lines(html)));
        }

        public void Dispose()
        {
            disposed = true;
        }

        private static List<string> Lines(string html)
        {
            string text = Regex.Replace(html, @"<!--.*?-->|<(script|style|head)\b.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|/h[1-6]|/li|/tr|/table|/ul|/ol|/title|hr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<li\b[^>]*>", "- ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", " ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", string.Empty));
            int perLine = (int)((PageWidth - 2 * Margin) / (FontSize * 0.6));
            var lines = new List<string>();
            foreach (string paragraph in Regex.Replace(text, @"\n\s*(\n\s*)+", "\n\n").Trim().Split('\n').Select(l => l.Trim()))
            {
                string rest = paragraph;
                do
                {
                    int cut = rest.Length <= perLine ? rest.Length : rest.LastIndexOf(' ', perLine) > 0 ? rest.LastIndexOf(' ', perLine) : perLine;
                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart();
                }
                while (rest.Length > 0);
            }
            return lines;
        }

        private static PdfSharp.Pdf.PdfDocument Write(List<string> lines)
        {
            var document = new PdfSharp.Pdf.PdfDocument();
            var font = new PdfDictionary(document);
            font.Elements.SetName("/Type", "/Font");
            font.Elements.SetName("/Subtype", "/Type1");
            font.Elements.SetName("/BaseFont", "/Courier");
            font.Elements.SetName("/Encoding", "/WinAnsiEncoding");
            document.Internals.AddObject(font);
            int perPage = (int)((PageHeight - 2 * Margin) / Leading);
            for (int start = 0; start == 0 || start < lines.Count; start += perPage)
            {
                PdfSharp.Pdf.PdfPage page = document.AddPage();
                page.Width = PdfSharp.Drawing.XUnit.FromPoint(PageWidth);
                page.Height = PdfSharp.Drawing.XUnit.FromPoint(PageHeight);
                var fonts = new PdfDictionary(document);
                fonts.Elements.SetReference("/F1", font);
                page.Resources.Elements["/Font"] = fonts;
                var content = new StringBuilder(FormattableString.Invariant($"BT /F1 {FontSize} Tf {Leading} TL {Margin} {PageHeight - Margin - FontSize} Td\n"));
                foreach (string line in lines.Skip(start).Take(perPage))
                {
                    string escaped = new string(line.Select(c => c > 255 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                    content.Append('(').Append(escaped).Append(") Tj T*\n");
                }
                content.Append("ET\n");
                page.Contents.AppendContent().CreateStream(Encoding.Latin1.GetBytes(content.ToString()));
            }
            return document;
        }
    }
}
