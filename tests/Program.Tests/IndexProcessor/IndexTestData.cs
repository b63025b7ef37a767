using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using IxdeLia.Index.Processor;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;

namespace Program.Tests.IndexProcessing
{
    /// <summary>
    /// Made-up PDF and OCR pages: every character is 6 wide and 10 high, words on a line are one
    /// character apart, and positions are given top-left as the indexes report them.
    /// </summary>
    internal static class IndexTestData
    {
        /// <summary>
        /// Lines are given from the top, and PageHeight turns that into PDF y counted up from the
        /// bottom.
        /// </summary>
        internal const float CharWidth = 6, Height = 10, PageHeight = 800;

        internal sealed record Doc(string FileName) : IDocument;

        internal sealed record OrientedRect(double X, double Y, double Width, double Height) : IOrientedRectangle
        {
            public double Angle => 0;
            /// <summary>
            /// Y is the top edge counted up from the bottom, and the box reaches Height below it;
            /// top 100 gives Y 700 and a box from 690 to 700.
            /// </summary>
            public RectangleF BoundingRectangle => new RectangleF((float)X, (float)(Y - Height), (float)Width, (float)Height);
        }

        internal sealed record PdfCharacter(IOrientedRectangle Rectangle, string UnicodeData) : IPdfCharacter;

        internal sealed record PdfWord(IOrientedRectangle Rectangle, string Text, List<IPdfCharacter> Characters) : IPdfWord;

        internal sealed record PdfPage(int PageNumber, List<IPdfWord> Words) : IPage
        {
            public int Rotate => 0;
            public double Width => 600;
            public double Height => PageHeight;
        }

        internal sealed record OcrWord(RectangleF Rectangle, string Text) : IWord
        {
            public double Angle => 0;
        }

        internal sealed record OcrCell(List<RectangleF> Location, string Content, int RowIndex, int ColumnIndex) : IAzureCell
        {
            public int RowSpan => 1;
            public int ColumnSpan => 1;
            public bool IsRowHeader => false;
            public bool IsColumnHeader => false;
            public bool IsStubHeader => false;
        }

        internal sealed record OcrTable(int PageNumber, List<IAzureCell> Cells, List<RectangleF> Locations) : IAzureTable
        {
            /// <summary>
            /// Counts are the largest index plus one; Max throws on an empty cell list.
            /// </summary>
            public int NumberOfColumns => Cells.Max(c => c.ColumnIndex) + 1;
            public int NumberOfRows => Cells.Max(c => c.RowIndex) + 1;
        }

        internal sealed record OcrPage(int PageNumber, List<List<IWord>> Lines, List<IAzureTable> TablesOnPage) : IAzureDIPage
        {
            public float? Angle => 0;
        }

        /// <summary>A PDF page of text lines, each given as (left, top, text).</summary>
        internal static IPage Page(int pageNumber, params (float Left, float Top, string Text)[] lines)
        {
            var words = new List<IPdfWord>();
            foreach (var (left, top, text) in lines)
            {
                float x = left;
                // Words are split on single spaces; two spaces make an empty word that still
                // advances x by one character.
                foreach (string word in text.Split(' '))
                {
                    var characters = word.Select((c, i) => (IPdfCharacter)new PdfCharacter(
                        new OrientedRect(x + i * CharWidth, PageHeight - top, CharWidth, Height), c.ToString())).ToList();
                    words.Add(new PdfWord(new OrientedRect(x, PageHeight - top, word.Length * CharWidth, Height), word, characters));
                    // Moves past the word and one space: "Invoice" moves x on by 8 * 6 = 48.
                    x += (word.Length + 1) * CharWidth;
                }
            }

            return new PdfPage(pageNumber, words);
        }

        /// <summary>An OCR line of one word at (left, top).</summary>
        internal static List<IWord> OcrLine(float left, float top, string text)
        {
            // The word is as wide as its characters, 6 each.
            return new List<IWord> { new OcrWord(new RectangleF(left, top, text.Length * CharWidth, Height), text) };
        }

        internal static IndexProcessor Processor(bool onlyListed = false)
        {
            var culture = CultureInfo.GetCultureInfo("nl-NL");
            // An empty list with override_defaults false keeps the built-in post-processors; true
            // leaves none running.
            return new IndexProcessor(culture, culture).WithPostProcessors(new List<IIndexPostProcessor>(), override_defaults: onlyListed);
        }

        internal static IndexCollection Index(IDocument document, params IPage[] pages)
        {
            return Processor().IndexDocument(document, pages);
        }

        internal static RectangleF Box(IndexedLocation location)
        {
            return new RectangleF(location.Left, location.Top, location.Width, location.Height);
        }
    }
}
