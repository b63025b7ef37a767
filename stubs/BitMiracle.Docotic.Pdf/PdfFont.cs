// Stand-in for BitMiracle.Docotic.Pdf.PdfFont and PdfFontFormat of the BitMiracle.Docotic.Pdf
// package (not served). The font dictionaries are PDFsharp 6.2.4 objects; which characters a font
// shows comes from the letters PdfPig 0.1.16 reads. RemoveUnusedGlyphs empties the outlines of
// the glyphs no letter uses in an embedded TrueType program (glyf/loca tables).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PdfSharp.Pdf;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.PdfFonts;

namespace BitMiracle.Docotic.Pdf
{
    public enum PdfFontFormat
    {
        Type1,
        TrueType,
        Type3,
        CidType0,
        CidType2,
    }

    public sealed class PdfFont
    {
        private static readonly ConditionalWeakTable<PdfDocument, PdfFont> standardFonts = new ConditionalWeakTable<PdfDocument, PdfFont>();
        private static readonly ConditionalWeakTable<PdfDocument, Dictionary<string, PdfDictionary>> fontsByName = new ConditionalWeakTable<PdfDocument, Dictionary<string, PdfDictionary>>();
        private static readonly string[] fontFileKeys = { "/FontFile", "/FontFile2", "/FontFile3" };
        private readonly PdfDocument owner;
        private readonly bool latin1;
        private Dictionary<string, byte[]> codesByText;

        internal PdfFont(PdfDocument owner, PdfDictionary dict, bool latin1 = false)
        {
            this.owner = owner;
            Dict = dict;
            this.latin1 = latin1;
        }

        internal PdfDictionary Dict { get; }

        public string Name
        {
            get
            {
                string name = Dict.Elements.GetName("/BaseFont").TrimStart('/');
                int plus = name.IndexOf('+');
                return plus == 6 ? name.Substring(7) : name;
            }
        }

        public bool Embedded => Descriptor != null && fontFileKeys.Any(Descriptor.Elements.ContainsKey);

        public string EncodingName
        {
            get
            {
                PdfItem encoding = Dict.Elements.GetValue("/Encoding");
                if (encoding is PdfName name)
                {
                    return name.Value.TrimStart('/');
                }
                if (encoding is PdfDictionary dict)
                {
                    string baseEncoding = dict.Elements.GetName("/BaseEncoding");
                    return string.IsNullOrEmpty(baseEncoding) ? "Custom" : baseEncoding.TrimStart('/');
                }
                return "Built-In";
            }
        }

        public PdfFontFormat Format
        {
            get
            {
                switch (Dict.Elements.GetName("/Subtype"))
                {
                    case "/TrueType":
                        return PdfFontFormat.TrueType;
                    case "/Type3":
                        return PdfFontFormat.Type3;
                    case "/Type0":
                        return Descendant?.Elements.GetName("/Subtype") == "/CIDFontType2" ? PdfFontFormat.CidType2 : PdfFontFormat.CidType0;
                    default:
                        return PdfFontFormat.Type1;
                }
            }
        }

        public bool Bold => (Flags & (1 << 18)) != 0 || Descriptor?.Elements.GetReal("/FontWeight") >= 600 || Name.Contains("Bold", StringComparison.OrdinalIgnoreCase);

        public bool Italic => (Flags & (1 << 6)) != 0 || (Descriptor?.Elements.GetReal("/ItalicAngle") ?? 0) != 0
            || Name.Contains("Italic", StringComparison.OrdinalIgnoreCase) || Name.Contains("Oblique", StringComparison.OrdinalIgnoreCase);

        private PdfDictionary Descendant => Dict.Elements.GetArray("/DescendantFonts")?.Elements.GetDictionary(0);

        private PdfDictionary Descriptor => (Descendant ?? Dict).Elements.GetDictionary("/FontDescriptor");

        private int Flags => Descriptor?.Elements.GetInteger("/Flags") ?? 0;

        /// <summary>
        /// Drops the embedded font program; viewers then use a font installed on their system.
        /// </summary>
        public void Unembed()
        {
            foreach (string key in fontFileKeys)
            {
                Descriptor?.Elements.Remove(key);
            }
        }

        public void RemoveUnusedGlyphs()
        {
            PdfDictionary file = Descriptor?.Elements.GetDictionary("/FontFile2");
            if (file?.Stream == null)
            {
                return;
            }
            byte[] program = file.Stream.UnfilteredValue;
            var tables = TrueType.Tables(program);
            if (!tables.ContainsKey("glyf") || !tables.ContainsKey("loca") || !tables.ContainsKey("head") || !tables.ContainsKey("maxp"))
            {
                return;
            }
            var used = new HashSet<int> { 0 };
            foreach (var (code, text) in UsedCharacters())
            {
                used.UnionWith(GlyphsOf(code, text, program, tables));
            }
            byte[] subset = TrueType.KeepGlyphs(program, tables, used);
            using (var packed = new MemoryStream())
            {
                using (var zlib = new ZLibStream(packed, CompressionLevel.SmallestSize, true))
                {
                    zlib.Write(subset, 0, subset.Length);
                }
                file.Stream.Value = packed.ToArray();
            }
            file.Elements.SetName("/Filter", "/FlateDecode");
            file.Elements.Remove("/DecodeParms");
            file.Elements.SetInteger("/Length1", subset.Length);
            file.Elements.SetInteger("/Length", file.Stream.Value.Length);
        }

        /// <summary>
        /// The font of a letter PdfPig read: the font of that name among the page's fonts, else
        /// among the document's, else Helvetica.
        /// </summary>
        internal static PdfFont Find(PdfDocument owner, Letter letter, PdfSharp.Pdf.PdfPage page)
        {
            string name = "/" + letter.FontName;
            PdfDictionary pageFonts = page.Resources.Elements.GetDictionary("/Font");
            PdfDictionary dict = pageFonts?.Elements.Keys.Select(k => pageFonts.Elements.GetDictionary(k)).FirstOrDefault(d => d?.Elements.GetName("/BaseFont") == name);
            if (dict == null)
            {
                Dictionary<string, PdfDictionary> byName = fontsByName.GetValue(owner, doc => doc.Doc.Internals.GetAllObjects().OfType<PdfDictionary>()
                    .Where(d => d.Elements.GetName("/Type") == "/Font" && d.Elements.ContainsKey("/BaseFont"))
                    .GroupBy(d => d.Elements.GetName("/BaseFont")).ToDictionary(g => g.Key, g => g.First()));
                byName.TryGetValue(name, out dict);
            }
            return dict != null ? owner.FontFor(dict) : Standard(owner);
        }

        /// <summary>
        /// Helvetica (a standard font that needs no embedding) with WinAnsi encoding.
        /// </summary>
        internal static PdfFont Standard(PdfDocument owner)
        {
            return standardFonts.GetValue(owner, doc =>
            {
                var helvetica = new PdfDictionary(doc.Doc);
                helvetica.Elements.SetName("/Type", "/Font");
                helvetica.Elements.SetName("/Subtype", "/Type1");
                helvetica.Elements.SetName("/BaseFont", "/Helvetica");
                helvetica.Elements.SetName("/Encoding", "/WinAnsiEncoding");
                doc.Doc.Internals.AddObject(helvetica);
                return new PdfFont(doc, helvetica, true);
            });
        }

        /// <summary>
        /// The letter's bytes in this font: the code whose Unicode value PdfPig reports for it.
        /// </summary>
        internal byte[] Encode(Letter letter)
        {
            if (latin1 || letter.GetFont() == null)
            {
                return Encoding.Latin1.GetBytes(new string(letter.Value.Select(c => c > 255 ? '?' : c).ToArray()));
            }
            if (codesByText == null)
            {
                codesByText = new Dictionary<string, byte[]>();
                IFont read = letter.GetFont();
                bool twoBytes = Dict.Elements.GetName("/Subtype") == "/Type0";
                for (int code = twoBytes ? 0xFFFF : 0xFF; code >= 0; code--)
                {
                    if (read.TryGetUnicode(code, out string text) && text != null)
                    {
                        codesByText[text] = twoBytes ? new[] { (byte)(code >> 8), (byte)code } : new[] { (byte)code };
                    }
                }
            }
            if (codesByText.TryGetValue(letter.Value, out byte[] bytes))
            {
                return bytes;
            }
            return letter.Value.Length == 1 && letter.Value[0] < 256 && Dict.Elements.GetName("/Subtype") != "/Type0"
                ? new[] { (byte)letter.Value[0] }
                : Array.Empty<byte>();
        }

        private IEnumerable<(int Code, string Text)> UsedCharacters()
        {
            var seen = new HashSet<(int, string)>();
            foreach (var page in owner.Reader.GetPages())
            {
                foreach (Letter letter in page.Letters)
                {
                    if (ReferenceEquals(Find(owner, letter, owner.Doc.Pages[page.Number - 1]), this))
                    {
                        byte[] bytes = Encode(letter);
                        int code = bytes.Aggregate(0, (acc, b) => (acc << 8) | b);
                        if (bytes.Length > 0 && seen.Add((code, letter.Value)))
                        {
                            yield return (code, letter.Value);
                        }
                    }
                }
            }
        }

        private IEnumerable<int> GlyphsOf(int code, string text, byte[] program, Dictionary<string, (int Offset, int Length)> tables)
        {
            if (Descendant != null)
            {
                // CID to glyph: identity, or two bytes per CID in the map stream.
                PdfDictionary map = Descendant.Elements.GetDictionary("/CIDToGIDMap");
                byte[] entries = map?.Stream?.UnfilteredValue;
                yield return entries != null && 2 * code + 1 < entries.Length ? (entries[2 * code] << 8) | entries[2 * code + 1] : code;
                yield break;
            }
            if (!tables.ContainsKey("cmap"))
            {
                yield break;
            }
            foreach (int glyph in TrueType.CmapLookup(program, tables["cmap"].Offset, code, text))
            {
                yield return glyph;
            }
        }
    }

    /// <summary>
    /// Reading and rewriting the parts of a TrueType program that glyph removal needs.
    /// </summary>
    internal static class TrueType
    {
        internal static int U16(byte[] d, int o) => o + 1 < d.Length ? (d[o] << 8) | d[o + 1] : 0;

        internal static int U32(byte[] d, int o) => (U16(d, o) << 16) | U16(d, o + 2);

        internal static Dictionary<string, (int Offset, int Length)> Tables(byte[] d)
        {
            var tables = new Dictionary<string, (int, int)>();
            for (int i = 0, n = U16(d, 4); i < n && 12 + 16 * i + 16 <= d.Length; i++)
            {
                int r = 12 + 16 * i;
                tables[Encoding.ASCII.GetString(d, r, 4)] = (U32(d, r + 8), U32(d, r + 12));
            }
            return tables;
        }

        /// <summary>
        /// Glyph ids for a simple font's code through the (3,0), (1,0) or (3,1) subtable.
        /// </summary>
        internal static IEnumerable<int> CmapLookup(byte[] d, int cmap, int code, string text)
        {
            for (int i = 0, n = U16(d, cmap + 2); i < n; i++)
            {
                int platform = U16(d, cmap + 4 + 8 * i), encoding = U16(d, cmap + 6 + 8 * i);
                int sub = cmap + U32(d, cmap + 8 + 8 * i);
                int[] keys = platform == 3 && encoding == 0 ? new[] { code, 0xF000 + code }
                    : platform == 1 && encoding == 0 ? new[] { code }
                    : platform == 3 && encoding == 1 && text.Length == 1 ? new[] { (int)text[0] }
                    : Array.Empty<int>();
                foreach (int key in keys)
                {
                    int glyph = Lookup(d, sub, key);
                    if (glyph > 0)
                    {
                        yield return glyph;
                    }
                }
            }
        }

        private static int Lookup(byte[] d, int sub, int key)
        {
            switch (U16(d, sub))
            {
                case 0:
                    return key < 256 ? d[sub + 6 + key] : 0;
                case 6:
                    int first = U16(d, sub + 6), count = U16(d, sub + 8);
                    return key >= first && key < first + count ? U16(d, sub + 10 + 2 * (key - first)) : 0;
                case 4:
                    int segments = U16(d, sub + 6) / 2;
                    int ends = sub + 14, starts = ends + 2 * segments + 2, deltas = starts + 2 * segments, ranges = deltas + 2 * segments;
                    for (int s = 0; s < segments; s++)
                    {
                        if (key > U16(d, ends + 2 * s) || key < U16(d, starts + 2 * s))
                        {
                            continue;
                        }
                        int range = U16(d, ranges + 2 * s);
                        if (range == 0)
                        {
                            return (key + U16(d, deltas + 2 * s)) & 0xFFFF;
                        }
                        int glyph = U16(d, ranges + 2 * s + range + 2 * (key - U16(d, starts + 2 * s)));
                        return glyph == 0 ? 0 : (glyph + U16(d, deltas + 2 * s)) & 0xFFFF;
                    }
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A copy of the program in which every glyph outside keep (and the parts of composites in
        /// keep) has no outline. Glyph ids stay as they are.
        /// </summary>
        internal static byte[] KeepGlyphs(byte[] d, Dictionary<string, (int Offset, int Length)> tables, HashSet<int> keep)
        {
            bool longOffsets = U16(d, tables["head"].Offset + 50) == 1;
            int glyphCount = U16(d, tables["maxp"].Offset + 4);
            int loca = tables["loca"].Offset, glyf = tables["glyf"].Offset;
            int Start(int g) => longOffsets ? U32(d, loca + 4 * g) : 2 * U16(d, loca + 2 * g);
            var pending = new Stack<int>(keep.Where(g => g < glyphCount));
            while (pending.Count > 0)
            {
                int g = pending.Pop(), o = glyf + Start(g);
                if (Start(g + 1) <= Start(g) || (short)U16(d, o) >= 0)
                {
                    continue;
                }
                // Composite glyph: keep each part it is built from.
                int flags, p = o + 10;
                do
                {
                    flags = U16(d, p);
                    int part = U16(d, p + 2);
                    if (part < glyphCount && keep.Add(part))
                    {
                        pending.Push(part);
                    }
                    p += 4 + ((flags & 1) != 0 ? 4 : 2) + ((flags & 8) != 0 ? 2 : (flags & 0x40) != 0 ? 4 : (flags & 0x80) != 0 ? 8 : 0);
                }
                while ((flags & 0x20) != 0 && p < d.Length);
            }
            var newGlyf = new MemoryStream();
            var offsets = new List<int>();
            for (int g = 0; g < glyphCount; g++)
            {
                offsets.Add((int)newGlyf.Length);
                if (keep.Contains(g) && Start(g + 1) > Start(g))
                {
                    newGlyf.Write(d, glyf + Start(g), Start(g + 1) - Start(g));
                    while (newGlyf.Length % 4 != 0)
                    {
                        newGlyf.WriteByte(0);
                    }
                }
            }
            offsets.Add((int)newGlyf.Length);
            var newLoca = new MemoryStream();
            foreach (int offset in offsets)
            {
                byte[] b = longOffsets ? new[] { (byte)(offset >> 24), (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset } : new[] { (byte)(offset >> 9), (byte)(offset >> 1) };
                newLoca.Write(b, 0, b.Length);
            }
            var replaced = new Dictionary<string, byte[]> { ["glyf"] = newGlyf.ToArray(), ["loca"] = newLoca.ToArray() };
            return Rebuild(d, tables, replaced);
        }

        private static byte[] Rebuild(byte[] d, Dictionary<string, (int Offset, int Length)> tables, Dictionary<string, byte[]> replaced)
        {
            var tags = tables.Keys.OrderBy(t => t, StringComparer.Ordinal).ToList();
            var output = new MemoryStream();
            output.Write(d, 0, 12);
            output.Write(new byte[16 * tags.Count], 0, 16 * tags.Count);
            var records = new List<byte>();
            foreach (string tag in tags)
            {
                byte[] data = replaced.TryGetValue(tag, out byte[] r) ? r : d.Skip(tables[tag].Offset).Take(tables[tag].Length).ToArray();
                int offset = (int)output.Length;
                output.Write(data, 0, data.Length);
                while (output.Length % 4 != 0)
                {
                    output.WriteByte(0);
                }
                uint sum = 0;
                for (int i = 0; i < data.Length; i += 4)
                {
                    sum += (uint)(((i < data.Length ? data[i] : 0) << 24) | ((i + 1 < data.Length ? data[i + 1] : 0) << 16) | ((i + 2 < data.Length ? data[i + 2] : 0) << 8) | (i + 3 < data.Length ? data[i + 3] : 0));
                }
                records.AddRange(Encoding.ASCII.GetBytes(tag));
                foreach (uint value in new[] { sum, (uint)offset, (uint)data.Length })
                {
                    records.AddRange(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
                }
            }
            byte[] result = output.ToArray();
            records.CopyTo(result, 12);
            result[4] = (byte)(tags.Count >> 8);
            result[5] = (byte)tags.Count;
            return result;
        }
    }
}
