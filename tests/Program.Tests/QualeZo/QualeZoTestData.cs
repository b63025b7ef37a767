using System;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Program.Tests.QualeZoTests
{
    /// <summary>
    /// Made-up PDFs: text lines in Helvetica 10 (standard font, not embedded) on A4 pages, each
    /// line given as (left, top, text) with top measured from the top of the page.
    /// </summary>
    internal static class QualeZoTestData
    {
        internal const double PageWidth = 595, PageHeight = 842, FontSize = 10;

        internal static byte[] Pdf(params (double Left, double Top, string Text)[][] pages)
        {
            var document = new PdfDocument();
            foreach (var lines in pages)
            {
                PdfPage page = document.AddPage();
                page.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(PageWidth, PageHeight));
                var font = new PdfDictionary(document);
                font.Elements["/Type"] = new PdfName("/Font");
                font.Elements["/Subtype"] = new PdfName("/Type1");
                font.Elements["/BaseFont"] = new PdfName("/Helvetica");
                font.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
                var fonts = new PdfDictionary(document);
                fonts.Elements["/F1"] = font;
                page.Resources.Elements["/Font"] = fonts;
                string content = string.Join(" ", lines.Select(l => FormattableString.Invariant(
                    $"BT /F1 {FontSize} Tf 1 0 0 1 {l.Left} {PageHeight - l.Top - FontSize} Tm ({l.Text}) Tj ET")));
                page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes(content));
            }
            using var stream = new MemoryStream();
            document.Save(stream, false);
            return stream.ToArray();
        }

        /// <summary>
        /// Writes the bytes to a new file in a fresh temporary folder and returns its path.
        /// </summary>
        internal static string WriteTemp(byte[] content, string fileName)
        {
            string folder = Path.Combine(Path.GetTempPath(), "qualezo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// An unsigned JWT ("alg": "none") with the given JSON payload.
        /// </summary>
        internal static string Token(string payloadJson)
        {
            static string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Part("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Part(payloadJson) + ".";
        }
    }
}
