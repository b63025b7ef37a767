using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QualeZo.Services.IsolatedStorage;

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
    }

    /// <summary>Isolated storage in memory, for the services that keep tokens and settings there.</summary>
    internal sealed class MemoryStorage : IIsolatedStorage
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public bool Contains(string key) => Values.ContainsKey(key);

        public string GetValue(string key, string defaultValue = null) => Values.GetValueOrDefault(key, defaultValue);

        public int GetValue(string key, int defaultValue = 0) => defaultValue;

        public long GetValue(string key, long defaultValue = 0) => defaultValue;

        public bool GetBooleanValue(string key, bool defaultValue) => defaultValue;

        public void SetValue(string key, string value) => Values[key] = value;

        public void SetBooleanValue(string key, bool value)
        {
        }
    }
}
