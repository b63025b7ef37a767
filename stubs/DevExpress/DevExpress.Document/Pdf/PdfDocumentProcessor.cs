// Stand-in for DevExpress.Pdf.PdfDocumentProcessor, PdfDocument, PdfPage and the text annotation facade that 006
// and 008 call. Pages, boxes, rotation, annotations and saving go through PDFsharp; words through PdfPig; page
// bitmaps through Docnet.Core (pdfium).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using DevExpress.XtraPrinting.Drawing;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;
using SharpRectangle = PdfSharp.Pdf.PdfRectangle;

namespace DevExpress.Pdf
{
    /// <summary>
    /// Loads, creates, edits and saves one PDF document at a time.
    /// </summary>
    public class PdfDocumentProcessor : IDisposable
    {
        private SharpDocument pdf;
        private byte[] loadedBytes;
        private int version;
        private SharpDocument importCopy;
        private int importVersion = -1;
        private string outputPath;
        private readonly Dictionary<object, PdfPage> pages = new(ReferenceEqualityComparer.Instance);
        private IEnumerator<PdfPageWord> wordSource;
        private readonly List<PdfPageWord> words = new();
        private int wordsVersion = -1;
        private int wordCursor = -1;

        public PdfDocument Document { get; private set; }

        public void LoadDocument(string path)
        {
            using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            LoadDocument(stream, true);
        }

        public void LoadDocument(Stream stream)
        {
            LoadDocument(stream, false);
        }

        /// <summary>
        /// The data is always copied, so the stream may be closed once this returns.
        /// </summary>
        public void LoadDocument(Stream stream, bool detachStreamAfterLoadComplete)
        {
            using MemoryStream copy = new();
            stream.CopyTo(copy);
            byte[] bytes = copy.ToArray();
            SharpDocument opened;
            try
            {
                opened = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            }
            catch (PdfReaderException)
            {
                // A document with an owner password can only be read: its pages are copied into an editable document.
                SharpDocument source = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import);
                opened = new SharpDocument();
                foreach (SharpPage page in source.Pages)
                {
                    opened.AddPage(page);
                }

                opened.Info.Elements.SetString("/Producer", source.Info.Producer);
            }

            CloseDocument();
            pdf = opened;
            loadedBytes = bytes;
            Document = new PdfDocument(this);
        }

        public void CreateEmptyDocument()
        {
            CloseDocument();
            pdf = new SharpDocument();
            Document = new PdfDocument(this);
        }

        /// <summary>
        /// The new document is written to the path when it is closed.
        /// </summary>
        public void CreateEmptyDocument(string path)
        {
            CreateEmptyDocument();
            outputPath = path;
        }

        public void CloseDocument()
        {
            if (pdf != null && outputPath != null)
            {
                SaveDocument(outputPath);
            }

            outputPath = null;
            wordSource?.Dispose();
            wordSource = null;
            words.Clear();
            pages.Clear();
            importCopy?.Dispose();
            importCopy = null;
            pdf?.Dispose();
            pdf = null;
            loadedBytes = null;
            Document = null;
            version++;
        }

        public void SaveDocument(string path)
        {
            File.WriteAllBytes(path, GetBytes());
        }

        public void SaveDocument(Stream stream)
        {
            SaveDocument(stream, false);
        }

        public void SaveDocument(Stream stream, bool detachStreamAfterSave)
        {
            byte[] bytes = GetBytes();
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// Steps forward through the words of all pages in page order; null past the last word.
        /// </summary>
        public PdfPageWord NextWord()
        {
            PrepareWords();
            if (wordCursor + 1 >= words.Count && wordSource.MoveNext())
            {
                words.Add(wordSource.Current);
            }

            wordCursor = Math.Min(wordCursor + 1, words.Count);
            return wordCursor < words.Count ? words[wordCursor] : null;
        }

        /// <summary>
        /// Steps back one word; null before the first word.
        /// </summary>
        public PdfPageWord PrevWord()
        {
            PrepareWords();
            wordCursor = Math.Max(wordCursor - 1, -1);
            return wordCursor >= 0 ? words[wordCursor] : null;
        }

        public PdfGraphics CreateGraphics()
        {
            return new PdfGraphics();
        }

        /// <summary>
        /// Adds a page with the given media box at the end, draws the graphics on it, and returns its 1-based number.
        /// </summary>
        public int RenderNewPage(PdfRectangle mediaBox, PdfGraphics graphics)
        {
            PdfPage page = AddNewPage(mediaBox);
            graphics.AddToPageForeground(page, 72, 72);
            return Document.Pages.Count;
        }

        public PdfPage AddNewPage(PdfRectangle mediaBox)
        {
            SharpPage page = RequirePdf().AddPage();
            page.MediaBox = ToSharp(mediaBox);
            Changed();
            return Wrap(page);
        }

        /// <summary>
        /// Adds a text (sticky note) annotation whose icon has its top-left corner at the point, in page coordinates.
        /// </summary>
        public PdfTextAnnotationFacade AddTextAnnotation(int pageNumber, PdfPoint point)
        {
            SharpPage page = RequirePdf().Pages[pageNumber - 1];
            PdfSharp.Pdf.Annotations.PdfTextAnnotation annotation = new(pdf);
            annotation.Rectangle = new SharpRectangle(new XPoint(point.X, point.Y - 20), new XPoint(point.X + 20, point.Y));
            page.Annotations.Add(annotation);
            Changed();
            return new PdfTextAnnotationFacade(this, annotation);
        }

        /// <summary>
        /// Renders the page as shown (its rotation applied) on white, scaled so its longer edge is largestEdgeLength pixels.
        /// </summary>
        public Bitmap CreateBitmap(int pageNumber, int largestEdgeLength)
        {
            PdfRectangle box = Document.Pages[pageNumber - 1].CropBox;
            double scale = largestEdgeLength / Math.Max(box.Width, box.Height);
            using var reader = DocLib.Instance.GetDocReader(GetBytes(), new PageDimensions(scale));
            using var pageReader = reader.GetPageReader(pageNumber - 1);
            int width = pageReader.GetPageWidth();
            int height = pageReader.GetPageHeight();
            byte[] pixels = pageReader.GetImage();
            for (int i = 0; i < pixels.Length; i += 4)
            {
                int alpha = pixels[i + 3];
                for (int c = 0; c < 3; c++)
                {
                    pixels[i + c] = (byte)((pixels[i + c] * alpha + 255 * (255 - alpha)) / 255);
                }

                pixels[i + 3] = 255;
            }

            Bitmap bitmap = new(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int row = 0; row < height; row++)
            {
                Marshal.Copy(pixels, row * width * 4, data.Scan0 + row * data.Stride, width * 4);
            }

            bitmap.UnlockBits(data);
            return bitmap;
        }

        public void Dispose()
        {
            CloseDocument();
        }

        internal SharpDocument RequirePdf()
        {
            return pdf ?? throw new InvalidOperationException("No document is loaded.");
        }

        /// <summary>
        /// Called after every change, so that saved bytes, words and import copies are made anew.
        /// </summary>
        internal void Changed()
        {
            version++;
            loadedBytes = null;
        }

        internal PdfPage Wrap(SharpPage page)
        {
            if (!pages.TryGetValue(page, out PdfPage wrapper))
            {
                wrapper = new PdfPage(this, page);
                pages[page] = wrapper;
            }

            return wrapper;
        }

        /// <summary>
        /// The page in a form this document can insert: its own page, or a copy read from the other document's current state.
        /// </summary>
        internal SharpPage Importable(PdfPage page)
        {
            if (page.Owner == this)
            {
                return page.Page;
            }

            return page.Owner.ImportCopyOf(page.Page);
        }

        private SharpPage ImportCopyOf(SharpPage page)
        {
            int index = RequirePdf().Pages.Cast<SharpPage>().ToList().FindIndex(p => ReferenceEquals(p, page));
            if (index < 0)
            {
                throw new InvalidOperationException("The page is no longer part of its document.");
            }

            if (importCopy == null || importVersion != version)
            {
                importCopy?.Dispose();
                importCopy = PdfReader.Open(new MemoryStream(GetBytes()), PdfDocumentOpenMode.Import);
                importVersion = version;
            }

            return importCopy.Pages[index];
        }

        private byte[] GetBytes()
        {
            if (loadedBytes != null)
            {
                return loadedBytes;
            }

            using MemoryStream stream = new();
            if (RequirePdf().PageCount == 0)
            {
                // PDFsharp refuses to write a document without pages.
                new TextPdfWriter().Save(stream, Document.Producer, false);
                loadedBytes = stream.ToArray();
                return loadedBytes;
            }

            // PDFsharp allows no change after saving, so the saved file is opened again and the page objects handed
            // out so far are pointed at their pages in it.
            List<SharpPage> before = pdf.Pages.Cast<SharpPage>().ToList();
            pdf.Save(stream, false);
            byte[] bytes = stream.ToArray();
            SharpDocument reopened = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            List<PdfPage> wrappers = pages.Values.ToList();
            pages.Clear();
            foreach (PdfPage wrapper in wrappers)
            {
                int index = before.FindIndex(page => ReferenceEquals(page, wrapper.Page));
                if (index >= 0)
                {
                    wrapper.Page = reopened.Pages[index];
                    pages[wrapper.Page] = wrapper;
                }
            }

            pdf.Dispose();
            pdf = reopened;
            loadedBytes = bytes;
            return loadedBytes;
        }

        private void PrepareWords()
        {
            if (wordsVersion == version)
            {
                return;
            }

            wordSource?.Dispose();
            words.Clear();
            wordCursor = -1;
            byte[] bytes = GetBytes();
            if (pdf.Pages.Cast<SharpPage>().Any(page => page.Rotate % 360 != 0))
            {
                // PdfPig turns the coordinates of rotated pages; the words are read from a copy without rotation so
                // that their rectangles stay in the coordinates of the unrotated page.
                using SharpDocument copy = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
                foreach (SharpPage page in copy.Pages)
                {
                    page.Rotate = 0;
                }

                using MemoryStream stream = new();
                copy.Save(stream, false);
                bytes = stream.ToArray();
            }

            wordSource = ReadWords(bytes).GetEnumerator();
            wordsVersion = version;
        }

        private static IEnumerable<PdfPageWord> ReadWords(byte[] bytes)
        {
            using UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(bytes);
            foreach (UglyToad.PdfPig.Content.Page page in document.GetPages())
            {
                // PdfPig measures from the crop box corner; the words are given in page coordinates.
                UglyToad.PdfPig.Core.PdfRectangle crop = page.CropBox.Bounds;
                foreach (UglyToad.PdfPig.Content.Word word in page.GetWords())
                {
                    UglyToad.PdfPig.Core.PdfRectangle box = word.BoundingBox;
                    double angle = (box.Rotation * Math.PI / 180 + 2 * Math.PI) % (2 * Math.PI);
                    PdfOrientedRectangle rectangle = new(box.TopLeft.X + crop.Left, box.TopLeft.Y + crop.Bottom, box.Width, box.Height, angle);
                    yield return new PdfPageWord(page.Number, new List<PdfOrientedRectangle> { rectangle });
                }
            }
        }

        internal static SharpRectangle ToSharp(PdfRectangle box)
        {
            return new SharpRectangle(new XPoint(box.Left, box.Bottom), new XPoint(box.Right, box.Top));
        }

        internal static PdfRectangle FromSharp(SharpRectangle box)
        {
            return new PdfRectangle(box.X1, box.Y1, box.X2, box.Y2);
        }
    }

    public class PdfDocument
    {
        private readonly PdfDocumentProcessor processor;

        internal PdfDocument(PdfDocumentProcessor processor)
        {
            this.processor = processor;
            Pages = new PdfPageList(processor);
        }

        public IList<PdfPage> Pages { get; }

        /// <summary>
        /// The producer as it was set; PDFsharp's own note around it ("PDFsharp ... (Original: X)") is left out.
        /// </summary>
        public string Producer
        {
            get
            {
                string producer = processor.RequirePdf().Info.Producer ?? string.Empty;
                int start = producer.IndexOf("(Original: ", StringComparison.Ordinal);
                return producer.StartsWith("PDFsharp", StringComparison.Ordinal) && start >= 0 && producer.EndsWith(")")
                    ? producer.Substring(start + 11, producer.Length - start - 12)
                    : producer;
            }
            set
            {
                processor.RequirePdf().Info.Elements.SetString("/Producer", value ?? string.Empty);
                processor.Changed();
            }
        }
    }

    public class PdfPage
    {
        internal PdfPage(PdfDocumentProcessor owner, SharpPage page)
        {
            Owner = owner;
            Page = page;
        }

        internal PdfDocumentProcessor Owner { get; }

        internal SharpPage Page { get; set; }

        /// <summary>
        /// The crop box, or the media box when the page has none.
        /// </summary>
        public PdfRectangle CropBox => PdfDocumentProcessor.FromSharp(Page.CropBox.IsZero ? Page.MediaBox : Page.CropBox);

        public PdfRectangle MediaBox => PdfDocumentProcessor.FromSharp(Page.MediaBox);

        /// <summary>
        /// Clockwise display rotation, kept within 0, 90, 180 or 270.
        /// </summary>
        public int Rotate
        {
            get => ((Page.Rotate % 360) + 360) % 360;
            set
            {
                Page.Rotate = ((value % 360) + 360) % 360;
                Owner.Changed();
            }
        }
    }

    /// <summary>
    /// The page list of a document; pages of other documents are copied in when added or set.
    /// </summary>
    internal class PdfPageList : IList<PdfPage>
    {
        private readonly PdfDocumentProcessor processor;

        public PdfPageList(PdfDocumentProcessor processor)
        {
            this.processor = processor;
        }

        private PdfSharp.Pdf.PdfPages Sharp => processor.RequirePdf().Pages;

        public int Count => Sharp.Count;

        public bool IsReadOnly => false;

        public PdfPage this[int index]
        {
            get => processor.Wrap(Sharp[index]);
            set
            {
                RemoveAt(index);
                Insert(index, value);
            }
        }

        public void Add(PdfPage item)
        {
            Insert(Count, item);
        }

        public void Insert(int index, PdfPage item)
        {
            SharpPage page = processor.Importable(item);
            if (ReferenceEquals(page, item.Page) && !Contains(item))
            {
                // A page removed from this document is still in its object table, where PDFsharp adds it anew.
                processor.RequirePdf().Internals.RemoveObject(page);
            }

            Sharp.Insert(index, page);
            processor.Changed();
        }

        public int IndexOf(PdfPage item)
        {
            for (int i = 0; i < Count; i++)
            {
                if (ReferenceEquals(Sharp[i], item?.Page))
                {
                    return i;
                }
            }

            return -1;
        }

        public bool Remove(PdfPage item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
            }

            return index >= 0;
        }

        public void RemoveAt(int index)
        {
            Sharp.RemoveAt(index);
            processor.Changed();
        }

        public bool Contains(PdfPage item) => IndexOf(item) >= 0;

        public void Clear()
        {
            while (Count > 0)
            {
                RemoveAt(Count - 1);
            }
        }

        public void CopyTo(PdfPage[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public IEnumerator<PdfPage> GetEnumerator()
        {
            // A snapshot, so that pages can be moved to other documents while enumerating.
            return Enumerable.Range(0, Count).Select(i => this[i]).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Sets the properties of a text annotation that AddTextAnnotation added.
    /// </summary>
    public class PdfTextAnnotationFacade
    {
        private readonly PdfDocumentProcessor processor;
        private readonly PdfSharp.Pdf.Annotations.PdfTextAnnotation annotation;

        internal PdfTextAnnotationFacade(PdfDocumentProcessor processor, PdfSharp.Pdf.Annotations.PdfTextAnnotation annotation)
        {
            this.processor = processor;
            this.annotation = annotation;
        }

        public string Author
        {
            set => Set(() => annotation.Title = value);
        }

        public string Contents
        {
            set => Set(() => annotation.Contents = value);
        }

        public string IconName
        {
            set => Set(() => annotation.Elements.SetName("/Name", "/" + value));
        }

        public PdfRGBColor Color
        {
            set => Set(() => annotation.Color = XColor.FromArgb((int)Math.Round(value.R * 255), (int)Math.Round(value.G * 255), (int)Math.Round(value.B * 255)));
        }

        private void Set(Action change)
        {
            change();
            processor.Changed();
        }
    }
}
