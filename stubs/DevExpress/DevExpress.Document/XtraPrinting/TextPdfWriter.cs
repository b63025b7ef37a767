// Part of the stand-in for DevExpress.XtraPrinting: lays text and lines out on PDF pages in the standard Helvetica
// font (no font files needed) and writes the PDF file; used by the spreadsheet and rich-text PDF export.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace DevExpress.XtraPrinting.Drawing
{
    internal sealed class TextPdfWriter
    {
        // Helvetica advance widths (1/1000 em) of the characters 32 to 126.
        private static readonly int[] Widths =
        {
            278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278, 556, 556, 556, 556, 556, 556, 556, 556,
            556, 556, 278, 278, 584, 584, 584, 556, 1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722,
            778, 667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556, 333, 556, 556, 500, 556, 556, 278,
            556, 556, 222, 222, 500, 222, 833, 556, 556, 556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
        };

        private static readonly Encoding WinAnsi;

        private readonly List<(double Width, double Height, StringBuilder Content)> pages = new();

        static TextPdfWriter()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            WinAnsi = Encoding.GetEncoding(1252, new EncoderReplacementFallback("?"), DecoderFallback.ReplacementFallback);
        }

        public int PageCount => pages.Count;

        public void NewPage(double width, double height)
        {
            pages.Add((width, height, new StringBuilder()));
        }

        public static double Measure(string text, double size)
        {
            return text.Sum(c => c >= 32 && c <= 126 ? Widths[c - 32] : 556) * size / 1000;
        }

        /// <summary>
        /// Writes one line of text with its top at y, measured from the top of the current page.
        /// </summary>
        public void Text(double x, double y, double size, string text)
        {
            (double _, double height, StringBuilder content) = pages[^1];
            byte[] bytes = WinAnsi.GetBytes(text.Replace('\t', ' '));
            StringBuilder literal = new();
            foreach (byte b in bytes)
            {
                literal.Append(b is (byte)'(' or (byte)')' or (byte)'\\' ? "\\" + (char)b : b < 32 || b > 126 ? "\\" + Convert.ToString(b, 8).PadLeft(3, '0') : ((char)b).ToString());
            }

            content.Append($"BT /F1 {N(size)} Tf {N(x)} {N(height - y - size * 0.8)} Td ({literal}) Tj ET\n");
        }

        /// <summary>
        /// Draws a thin line; y is measured from the top of the current page.
        /// </summary>
        public void Line(double x1, double y1, double x2, double y2)
        {
            (double _, double height, StringBuilder content) = pages[^1];
            content.Append($"0.5 w 0.6 G {N(x1)} {N(height - y1)} m {N(x2)} {N(height - y2)} l S\n");
        }

        public void Save(Stream output, string producer, bool compressed)
        {
            List<byte[]> objects = new()
            {
                Ascii("<< /Type /Catalog /Pages 2 0 R >>"),
                Ascii("<< /Type /Pages /Kids [" + string.Concat(pages.Select((p, i) => $"{5 + 2 * i} 0 R ")) + $"] /Count {pages.Count} >>"),
                Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"),
                Concat(Ascii("<< /Producer ("), WinAnsi.GetBytes((producer ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")), Ascii(") >>"))
            };
            for (int i = 0; i < pages.Count; i++)
            {
                byte[] data = Encoding.ASCII.GetBytes(pages[i].Content.ToString());
                if (compressed)
                {
                    using MemoryStream packed = new();
                    using (ZLibStream zlib = new(packed, CompressionLevel.Optimal))
                    {
                        zlib.Write(data, 0, data.Length);
                    }

                    data = packed.ToArray();
                }

                objects.Add(Ascii($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {N(pages[i].Width)} {N(pages[i].Height)}] /Resources << /Font << /F1 3 0 R >> >> /Contents {6 + 2 * i} 0 R >>"));
                objects.Add(Concat(Ascii($"<< /Length {data.Length}{(compressed ? " /Filter /FlateDecode" : string.Empty)} >>\nstream\n"), data, Ascii("\nendstream")));
            }

            using MemoryStream file = new();
            file.Write(Ascii("%PDF-1.4\n"));
            List<long> offsets = new();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(file.Position);
                file.Write(Concat(Ascii($"{i + 1} 0 obj\n"), objects[i], Ascii("\nendobj\n")));
            }

            long xref = file.Position;
            file.Write(Ascii($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => $"{o:D10} 00000 n \n"))));
            file.Write(Ascii($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R /Info 4 0 R >>\nstartxref\n{xref}\n%%EOF\n"));
            file.Position = 0;
            file.CopyTo(output);
            output.Flush();
        }

        private static string N(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
    }
}
