// Stand-in for BitMiracle.Docotic.Pdf.PdfDocument and its open/save option types of the
// BitMiracle.Docotic.Pdf package (not served). Opening (with a password), editing and writing go
// through PDFsharp 6.2.4; reading page content goes through PdfPig 0.1.16. PDFsharp always drops
// unreachable objects and writes numbers and names inline, so RemoveUnusedObjects and
// OptimizeIndirectObjects need nothing more; UseObjectStreams is done by ObjectStreams.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Pig = UglyToad.PdfPig;

namespace BitMiracle.Docotic.Pdf
{
    public class PdfException : Exception
    {
        internal PdfException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class PdfStandardDecryptionHandler
    {
        public PdfStandardDecryptionHandler(string password)
        {
            Password = password ?? string.Empty;
        }

        internal string Password { get; }
    }

    public class PdfEncryptionInfo
    {
    }

    public class PdfStandardEncryptionInfo : PdfEncryptionInfo
    {
        internal PdfStandardEncryptionInfo(bool requiresPasswordToOpen)
        {
            RequiresPasswordToOpen = requiresPasswordToOpen;
        }

        public bool RequiresPasswordToOpen { get; }
    }

    public sealed class PdfXObjectCacheOptions
    {
        /// <summary>
        /// When on, an image that has to be written as a new XObject for drawing is written once and reused.
        /// </summary>
        public bool Enabled { get; set; }
    }

    public sealed class PdfConfigurationOptions
    {
        private PdfConfigurationOptions()
        {
        }

        public PdfXObjectCacheOptions XObjectCache { get; } = new PdfXObjectCacheOptions();

        public static PdfConfigurationOptions Create()
        {
            return new PdfConfigurationOptions();
        }
    }

    public enum PdfCompression
    {
        Flate,
    }

    public class PdfSaveOptions
    {
        public PdfCompression Compression { get; set; } = PdfCompression.Flate;
        public bool UseObjectStreams { get; set; }
        public bool RemoveUnusedObjects { get; set; } = true;
        public bool OptimizeIndirectObjects { get; set; }
        public bool WriteWithoutFormatting { get; set; }
    }

    /// <summary>
    /// A PDF document opened for reading and editing.
    /// </summary>
    public sealed class PdfDocument : IDisposable
    {
        private readonly Stream sourceStream;
        private readonly string password;
        private byte[] source;
        private Pig.PdfDocument reader;
        private List<PdfPage> pages;
        private Dictionary<string, PdfDictionary> imageIndex;
        private readonly Dictionary<PdfDictionary, PdfImage> images = new Dictionary<PdfDictionary, PdfImage>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<PdfDictionary, PdfFont> fonts = new Dictionary<PdfDictionary, PdfFont>(ReferenceEqualityComparer.Instance);

        public PdfDocument(string path) : this(path, null, null)
        {
        }

        public PdfDocument(Stream stream) : this(stream, null, null)
        {
        }

        public PdfDocument(string path, PdfConfigurationOptions options) : this(path, null, options)
        {
        }

        public PdfDocument(string path, PdfStandardDecryptionHandler handler) : this(path, handler, null)
        {
        }

        public PdfDocument(string path, PdfStandardDecryptionHandler handler, PdfConfigurationOptions options)
            : this(File.ReadAllBytes(path), null, handler, options)
        {
        }

        public PdfDocument(Stream stream, PdfStandardDecryptionHandler handler, PdfConfigurationOptions options)
            : this(ReadAll(stream), stream, handler, options)
        {
        }

        private PdfDocument(byte[] data, Stream stream, PdfStandardDecryptionHandler handler, PdfConfigurationOptions options)
        {
            source = data;
            sourceStream = stream;
            password = handler?.Password ?? string.Empty;
            Options = options ?? PdfConfigurationOptions.Create();
            Doc = Open(data, password);
        }

        internal PdfDocument(PdfSharp.Pdf.PdfDocument created)
        {
            Doc = created;
            password = string.Empty;
            Options = PdfConfigurationOptions.Create();
        }

        internal PdfSharp.Pdf.PdfDocument Doc { get; }
        internal PdfConfigurationOptions Options { get; }

        public int PageCount => Doc.PageCount;

        public IReadOnlyList<PdfPage> Pages => pages ??= Enumerable.Range(0, Doc.PageCount).Select(i => new PdfPage(this, i)).ToList();

        /// <summary>
        /// The page content as PdfPig reads it: the document as opened (or, for a new one, as written so far).
        /// </summary>
        internal Pig.PdfDocument Reader => reader ??= Pig.PdfDocument.Open(source ??= ToBytes(),
            new Pig.ParsingOptions { Password = password, UseLenientParsing = true, SkipMissingFonts = true });

        /// <summary>
        /// Null when the file is not encrypted. PdfPig reads only the standard security handler, so
        /// an encrypted file is reported as standard encryption.
        /// </summary>
        public static PdfEncryptionInfo GetEncryptionInfo(string path)
        {
            try
            {
                using (var document = Pig.PdfDocument.Open(path))
                {
                    return document.IsEncrypted ? new PdfStandardEncryptionInfo(false) : null;
                }
            }
            catch (Pig.Exceptions.PdfDocumentEncryptedException)
            {
                return new PdfStandardEncryptionInfo(true);
            }
        }

        public void Save(string path)
        {
            Save(path, new PdfSaveOptions());
        }

        public void Save(Stream stream)
        {
            Save(stream, new PdfSaveOptions());
        }

        public void Save(string path, PdfSaveOptions options)
        {
            byte[] bytes = ToBytes(options);
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// Writes at the stream's position; the stream the document was read from is overwritten.
        /// </summary>
        public void Save(Stream stream, PdfSaveOptions options)
        {
            byte[] bytes = ToBytes(options);
            if (ReferenceEquals(stream, sourceStream) && stream.CanSeek)
            {
                stream.Position = 0;
                stream.SetLength(0);
            }
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Makes every reference to a stream object with the same dictionary and data point at one copy.
        /// </summary>
        public void ReplaceDuplicateObjects()
        {
            var map = new Dictionary<PdfObject, PdfObject>(ReferenceEqualityComparer.Instance);
            int found;
            do
            {
                found = map.Count;
                var first = new Dictionary<string, PdfObject>();
                foreach (PdfObject obj in Doc.Internals.GetAllObjects())
                {
                    if (obj is PdfDictionary dict && dict.Stream != null && !map.ContainsKey(dict))
                    {
                        string key = KeyOf(dict, map) + "|" + Convert.ToHexString(SHA256.HashData(dict.Stream.Value ?? Array.Empty<byte>()));
                        if (first.TryGetValue(key, out PdfObject kept))
                        {
                            map[dict] = kept;
                        }
                        else
                        {
                            first[key] = dict;
                        }
                    }
                }
            }
            while (map.Count > found);

            if (map.Count > 0)
            {
                foreach (PdfObject obj in Doc.Internals.GetAllObjects())
                {
                    Redirect(obj, map);
                }
                Redirect(Doc.Internals.Catalog, map);
            }
        }

        public void RemoveStructureInformation()
        {
            Doc.Internals.Catalog.Elements.Remove("/StructTreeRoot");
            Doc.Internals.Catalog.Elements.Remove("/MarkInfo");
            foreach (PdfDictionary dict in Doc.Internals.GetAllObjects().OfType<PdfDictionary>())
            {
                dict.Elements.Remove("/StructParents");
                dict.Elements.Remove("/StructParent");
            }
        }

        public void RemovePieceInfo()
        {
            foreach (PdfDictionary dict in Doc.Internals.GetAllObjects().OfType<PdfDictionary>())
            {
                dict.Elements.Remove("/PieceInfo");
            }
        }

        /// <summary>
        /// Draws each form field's normal appearance into its page, then drops the fields.
        /// </summary>
        public void FlattenControls()
        {
            FlushCanvases();
            foreach (PdfSharp.Pdf.PdfPage page in Doc.Pages)
            {
                PdfArray annots = page.Elements.GetArray("/Annots");
                if (annots == null)
                {
                    continue;
                }
                var ops = new StringBuilder();
                for (int i = annots.Elements.Count - 1; i >= 0; i--)
                {
                    PdfDictionary annot = annots.Elements.GetDictionary(i);
                    if (annot == null || annot.Elements.GetName("/Subtype") != "/Widget")
                    {
                        continue;
                    }
                    PdfDictionary appearance = NormalAppearance(annot);
                    bool hidden = (annot.Elements.GetInteger("/F") & 2) != 0;
                    PdfRectangle rect = annot.Elements.GetRectangle("/Rect");
                    PdfArray bbox = appearance?.Elements.GetArray("/BBox");
                    if (appearance != null && !hidden && bbox != null && bbox.Elements.Count == 4)
                    {
                        double bx = bbox.Elements.GetReal(0), by = bbox.Elements.GetReal(1);
                        double bw = bbox.Elements.GetReal(2) - bx, bh = bbox.Elements.GetReal(3) - by;
                        if (bw != 0 && bh != 0)
                        {
                            double sx = rect.Width / bw, sy = rect.Height / bh;
                            string name = ResourceName(page, "/XObject", appearance, "/DFm");
                            ops.Append(FormattableString.Invariant($"q {sx:0.####} 0 0 {sy:0.####} {rect.X1 - bx * sx:0.####} {rect.Y1 - by * sy:0.####} cm {name} Do Q\n"));
                        }
                    }
                    annots.Elements.RemoveAt(i);
                }
                if (ops.Length > 0)
                {
                    AppendContent(page, ops.ToString(), false);
                }
            }
            Doc.Internals.Catalog.Elements.Remove("/AcroForm");
        }

        /// <summary>
        /// Drops resource entries that no content stream using the resource dictionary names.
        /// </summary>
        public void RemoveUnusedResources()
        {
            FlushCanvases();
            var used = new Dictionary<PdfDictionary, HashSet<string>>(ReferenceEqualityComparer.Instance);
            foreach (PdfSharp.Pdf.PdfPage page in Doc.Pages)
            {
                PdfDictionary resources = page.Elements.GetDictionary("/Resources");
                if (resources == null)
                {
                    continue;
                }
                if (!used.TryGetValue(resources, out HashSet<string> names))
                {
                    used[resources] = names = new HashSet<string>();
                }
                names.UnionWith(NamesIn(StreamsOf(page.Contents)));
                // Forms without resources of their own use the page's.
                PdfDictionary xobjects = resources.Elements.GetDictionary("/XObject");
                foreach (string key in xobjects?.Elements.Keys ?? Array.Empty<string>())
                {
                    PdfDictionary form = xobjects.Elements.GetDictionary(key);
                    if (form?.Stream != null && form.Elements.GetName("/Subtype") == "/Form" && !form.Elements.ContainsKey("/Resources"))
                    {
                        names.UnionWith(NamesIn(new[] { form.Stream.UnfilteredValue }));
                    }
                }
            }
            foreach (var pair in used)
            {
                foreach (string category in new[] { "/Font", "/XObject", "/ExtGState", "/ColorSpace", "/Pattern", "/Shading", "/Properties" })
                {
                    PdfDictionary entries = pair.Key.Elements.GetDictionary(category);
                    foreach (string key in entries?.Elements.Keys.ToArray() ?? Array.Empty<string>())
                    {
                        if (!pair.Value.Contains(key))
                        {
                            entries.Elements.Remove(key);
                        }
                    }
                }
            }
        }

        public IEnumerable<PdfFont> GetFonts()
        {
            return Doc.Internals.GetAllObjects().OfType<PdfDictionary>()
                .Where(d => d.Elements.GetName("/Type") == "/Font" && !d.Elements.GetName("/Subtype").StartsWith("/CIDFontType"))
                .Select(FontFor)
                .ToList();
        }

        public void Dispose()
        {
            reader?.Dispose();
            Doc.Dispose();
        }

        internal PdfFont FontFor(PdfDictionary dict)
        {
            if (!fonts.TryGetValue(dict, out PdfFont font))
            {
                fonts[dict] = font = new PdfFont(this, dict);
            }
            return font;
        }

        /// <summary>
        /// The image XObject with the same size and data as the image PdfPig read, or null (an inline image).
        /// </summary>
        internal PdfImage ImageFor(Pig.Content.IPdfImage image)
        {
            if (imageIndex == null)
            {
                imageIndex = new Dictionary<string, PdfDictionary>();
                foreach (PdfDictionary d in Doc.Internals.GetAllObjects().OfType<PdfDictionary>())
                {
                    if (d.Stream != null && d.Elements.GetName("/Subtype") == "/Image")
                    {
                        imageIndex.TryAdd(ImageKey(d.Elements.GetInteger("/Width"), d.Elements.GetInteger("/Height"), d.Stream.Value), d);
                    }
                }
            }
            if (image.IsInlineImage || !imageIndex.TryGetValue(ImageKey(image.WidthInSamples, image.HeightInSamples, image.RawMemory.ToArray()), out PdfDictionary dict))
            {
                return new PdfImage(this, image, null);
            }
            if (!images.TryGetValue(dict, out PdfImage found))
            {
                images[dict] = found = new PdfImage(this, image, dict);
            }
            return found;
        }

        /// <summary>
        /// The name under which the page's resources hold the object, added when missing.
        /// </summary>
        internal string ResourceName(PdfSharp.Pdf.PdfPage page, string category, PdfDictionary target, string prefix)
        {
            PdfDictionary entries = page.Resources.Elements.GetDictionary(category);
            if (entries == null)
            {
                entries = new PdfDictionary(Doc);
                page.Resources.Elements[category] = entries;
            }
            foreach (string key in entries.Elements.Keys)
            {
                if (ReferenceEquals(entries.Elements.GetDictionary(key), target))
                {
                    return key;
                }
            }
            if (!target.IsIndirect)
            {
                Doc.Internals.AddObject(target);
            }
            int n = 1;
            while (entries.Elements.ContainsKey(prefix + n))
            {
                n++;
            }
            entries.Elements.SetReference(prefix + n, target);
            return prefix + n;
        }

        /// <summary>
        /// Adds content after the page's own; the own content is wrapped in q/Q so that its state
        /// does not leak into the added part. With replace, the own content is dropped.
        /// </summary>
        internal void AppendContent(PdfSharp.Pdf.PdfPage page, string ops, bool replace)
        {
            byte[] bytes = Encoding.Latin1.GetBytes(ops);
            if (replace)
            {
                page.Contents.Elements.Clear();
                page.Contents.AppendContent().CreateStream(bytes);
                return;
            }
            page.Contents.PrependContent().CreateStream(Encoding.Latin1.GetBytes("q\n"));
            page.Contents.AppendContent().CreateStream(Encoding.Latin1.GetBytes("\nQ\n").Concat(bytes).ToArray());
        }

        internal void FlushCanvases()
        {
            foreach (PdfPage page in pages ?? new List<PdfPage>())
            {
                page.FlushCanvas();
            }
        }

        private byte[] ToBytes(PdfSaveOptions options = null)
        {
            FlushCanvases();
            options ??= new PdfSaveOptions();
            Doc.Options.Layout = options.WriteWithoutFormatting ? PdfWriterLayout.Compact : PdfWriterLayout.Standard;
            if (options.Compression == PdfCompression.Flate)
            {
                Doc.Options.CompressContentStreams = true;
                Doc.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
                foreach (PdfDictionary dict in Doc.Internals.GetAllObjects().OfType<PdfDictionary>().Where(d => d.Stream != null && !d.Elements.ContainsKey("/Filter")))
                {
                    dict.Stream.Zip();
                }
            }
            using (var output = new MemoryStream())
            {
                Doc.Save(output, false);
                return options.UseObjectStreams ? ObjectStreams.Pack(output.ToArray()) : output.ToArray();
            }
        }

        private static PdfSharp.Pdf.PdfDocument Open(byte[] data, string password)
        {
            try
            {
                return PdfReader.Open(new MemoryStream(data), password, PdfDocumentOpenMode.Modify);
            }
            catch (Exception modifyError)
            {
                // Without the owner password PDFsharp opens an encrypted file only for import:
                // the pages are then copied into a new document.
                try
                {
                    var imported = PdfReader.Open(new MemoryStream(data), password, PdfDocumentOpenMode.Import);
                    var copy = new PdfSharp.Pdf.PdfDocument();
                    foreach (PdfSharp.Pdf.PdfPage page in imported.Pages)
                    {
                        copy.AddPage(page);
                    }
                    return copy;
                }
                catch (Exception)
                {
                    throw new PdfException("The document cannot be opened: " + modifyError.Message, modifyError);
                }
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        private static string ImageKey(int width, int height, byte[] data)
        {
            return width + "x" + height + ":" + Convert.ToHexString(SHA256.HashData(data ?? Array.Empty<byte>()));
        }

        private static PdfDictionary NormalAppearance(PdfDictionary annot)
        {
            PdfDictionary ap = annot.Elements.GetDictionary("/AP");
            PdfDictionary normal = ap?.Elements.GetDictionary("/N");
            if (normal == null || normal.Stream != null)
            {
                return normal;
            }
            string state = annot.Elements.GetName("/AS");
            return string.IsNullOrEmpty(state) ? null : normal.Elements.GetDictionary(state);
        }

        private static IEnumerable<byte[]> StreamsOf(PdfItem contents)
        {
            PdfItem item = contents is PdfReference r ? r.Value : contents;
            if (item is PdfArray array)
            {
                return array.Elements.Select(e => (e is PdfReference er ? er.Value : e) as PdfDictionary)
                    .Where(d => d?.Stream != null).Select(d => d.Stream.UnfilteredValue).ToList();
            }
            return item is PdfDictionary dict && dict.Stream != null ? new[] { dict.Stream.UnfilteredValue } : Array.Empty<byte[]>();
        }

        private static IEnumerable<string> NamesIn(IEnumerable<byte[]> streams)
        {
            foreach (byte[] data in streams)
            {
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(Encoding.Latin1.GetString(data), @"/[^\s/\[\]()<>{}%]+"))
                {
                    yield return m.Value;
                }
            }
        }

        private static string KeyOf(PdfItem item, Dictionary<PdfObject, PdfObject> map)
        {
            switch (item)
            {
                case PdfReference r:
                    PdfObject target = r.Value is PdfObject o && map.TryGetValue(o, out PdfObject kept) ? kept : r.Value;
                    return "R" + target?.Reference?.ObjectID;
                case PdfArray a:
                    return "[" + string.Join(" ", a.Elements.Select(e => KeyOf(e, map))) + "]";
                case PdfDictionary d:
                    return "<<" + string.Join(" ", d.Elements.Keys.Where(k => k != "/Length").OrderBy(k => k, StringComparer.Ordinal)
                        .Select(k => k + " " + KeyOf(d.Elements[k], map))) + ">>";
                default:
                    return item?.ToString() ?? "null";
            }
        }

        private static void Redirect(PdfItem item, Dictionary<PdfObject, PdfObject> map)
        {
            if (item is PdfDictionary dict)
            {
                foreach (string key in dict.Elements.Keys.ToArray())
                {
                    PdfItem value = dict.Elements[key];
                    if (value is PdfReference r && r.Value is PdfObject o && map.TryGetValue(o, out PdfObject kept))
                    {
                        dict.Elements[key] = kept.Reference;
                    }
                    else if (value is PdfArray || (value is PdfDictionary d && !d.IsIndirect))
                    {
                        Redirect(value, map);
                    }
                }
            }
            else if (item is PdfArray array)
            {
                for (int i = 0; i < array.Elements.Count; i++)
                {
                    PdfItem value = array.Elements[i];
                    if (value is PdfReference r && r.Value is PdfObject o && map.TryGetValue(o, out PdfObject kept))
                    {
                        array.Elements[i] = kept.Reference;
                    }
                    else if ((value is PdfArray a && !a.IsIndirect) || (value is PdfDictionary d && !d.IsIndirect))
                    {
                        Redirect(value, map);
                    }
                }
            }
        }
    }
}
