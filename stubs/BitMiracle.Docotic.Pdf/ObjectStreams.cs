// Part of the stand-in for BitMiracle.Docotic.Pdf.PdfDocument (BitMiracle.Docotic.Pdf package, not
// served): PDFsharp 6.2.4 writes a classic cross-reference table, so PdfSaveOptions.UseObjectStreams
// is carried out here by rewriting that output with the objects that are not streams packed into
// Flate-compressed object streams and a cross-reference stream (PDF 1.5).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BitMiracle.Docotic.Pdf
{
    internal static class ObjectStreams
    {
        private const int ObjectsPerStream = 100;

        /// <summary>
        /// The same document with object streams; an encrypted document or an output that does not
        /// have the expected layout is returned unchanged.
        /// </summary>
        internal static byte[] Pack(byte[] pdf)
        {
            string text = Encoding.Latin1.GetString(pdf);
            Match start = Regex.Match(text, @"startxref\s+(\d+)\s+%%EOF\s*$");
            if (!start.Success)
            {
                return pdf;
            }
            int xref = int.Parse(start.Groups[1].Value, CultureInfo.InvariantCulture);
            Match table = Regex.Match(text.Substring(xref), @"^xref\s+0\s+(\d+)\s+");
            int trailerAt = text.IndexOf("trailer", xref, StringComparison.Ordinal);
            if (!table.Success || trailerAt < 0)
            {
                return pdf;
            }
            string trailer = text.Substring(trailerAt);
            if (trailer.Contains("/Encrypt"))
            {
                return pdf;
            }
            int size = int.Parse(table.Groups[1].Value, CultureInfo.InvariantCulture);
            var offsets = new SortedDictionary<int, int>();
            int entries = xref + table.Length;
            for (int n = 0; n < size; n++)
            {
                string entry = text.Substring(entries + 20 * n, 18);
                if (entry.EndsWith("n", StringComparison.Ordinal) && entry.Substring(11, 5) == "00000")
                {
                    offsets[n] = int.Parse(entry.Substring(0, 10), CultureInfo.InvariantCulture);
                }
                else if (entry.EndsWith("n", StringComparison.Ordinal))
                {
                    return pdf;
                }
            }
            var ends = offsets.Values.OrderBy(o => o).Append(xref).ToList();
            var output = new MemoryStream();
            void Write(string s) => output.Write(Encoding.Latin1.GetBytes(s));
            Write(Regex.Replace(text.Substring(0, text.IndexOf('\n') + 1), @"%PDF-1\.[0-4]\b", "%PDF-1.5"));
            Write("%\u00e2\u00e3\u00cf\u00d3\n");
            var located = new Dictionary<int, (int Type, int A, int B)>();
            var packed = new List<(int Number, string Body)>();
            foreach (var pair in offsets)
            {
                int end = ends.First(o => o > pair.Value);
                string obj = text.Substring(pair.Value, end - pair.Value);
                int body = obj.IndexOf("obj", StringComparison.Ordinal) + 3;
                int close = obj.LastIndexOf("endobj", StringComparison.Ordinal);
                if (close < body)
                {
                    return pdf;
                }
                if (obj.Contains("endstream"))
                {
                    located[pair.Key] = (1, (int)output.Length, 0);
                    Write(obj.Substring(0, close + 6) + "\n");
                }
                else
                {
                    packed.Add((pair.Key, obj.Substring(body, close - body).Trim()));
                }
            }
            int next = size;
            for (int i = 0; i < packed.Count; i += ObjectsPerStream)
            {
                var chunk = packed.Skip(i).Take(ObjectsPerStream).ToList();
                var header = new StringBuilder();
                var bodies = new StringBuilder();
                for (int k = 0; k < chunk.Count; k++)
                {
                    header.Append(chunk[k].Number).Append(' ').Append(bodies.Length).Append(' ');
                    bodies.Append(chunk[k].Body).Append('\n');
                    located[chunk[k].Number] = (2, next, k);
                }
                byte[] data = Deflate(Encoding.Latin1.GetBytes(header.ToString() + bodies));
                located[next] = (1, (int)output.Length, 0);
                Write($"{next} 0 obj\n<</Type/ObjStm/N {chunk.Count}/First {header.Length}/Filter/FlateDecode/Length {data.Length}>>\nstream\n");
                output.Write(data);
                Write("\nendstream\nendobj\n");
                next++;
            }
            int xrefNumber = next;
            located[xrefNumber] = (1, (int)output.Length, 0);
            var rows = new MemoryStream();
            for (int n = 0; n <= xrefNumber; n++)
            {
                var (type, a, b) = located.TryGetValue(n, out var found) ? found : (0, 0, n == 0 ? 65535 : 0);
                rows.Write(new[] { (byte)type, (byte)(a >> 24), (byte)(a >> 16), (byte)(a >> 8), (byte)a, (byte)(b >> 8), (byte)b });
            }
            byte[] xrefData = Deflate(rows.ToArray());
            string keep = string.Concat(new[] { @"/Root\s*\d+\s+\d+\s+R", @"/Info\s*\d+\s+\d+\s+R", @"/ID\s*\[[^\]]*\]" }.Select(p => Regex.Match(trailer, p).Value));
            Write($"{xrefNumber} 0 obj\n<</Type/XRef/Size {xrefNumber + 1}/W[1 4 2]{keep}/Filter/FlateDecode/Length {xrefData.Length}>>\nstream\n");
            output.Write(xrefData);
            Write($"\nendstream\nendobj\nstartxref\n{located[xrefNumber].A}\n%%EOF\n");
            return output.ToArray();
        }

        private static byte[] Deflate(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var zlib = new ZLibStream(output, CompressionLevel.SmallestSize, true))
                {
                    zlib.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
