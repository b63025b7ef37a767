using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxdeLia.Pdf.Parser.Handlers.Structs;
using IxdeLia.Pdf.Parser.Models;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;
using Word = IxdeLia.Pdf.Parser.Models.Word;

namespace IxdeLia.Pdf.Parser
{
    /// <summary>
    /// Reads the words of a PDF through PdfPig. The stream stays owned by the caller and must stay
    /// open until the parser is disposed.
    /// </summary>
    public class PdfParser : IPdfParser
    {
        private readonly PdfDocument document;

        public PdfParser(Stream stream)
        {
            document = PdfDocument.Open(stream);
        }

        /// <summary>
        /// Word rectangles are in the unrotated page space (see OrientedRectangle); Rotate, Width and
        /// Height let the reader turn them to the page as shown.
        /// </summary>
        public IEnumerable<PageWords> EnumerateWordsByPage()
        {
            foreach (Page page in document.GetPages())
            {
                PdfRectangle cropBox = page.CropBox.Bounds;
                // The extractor joins letters in every direction but not in drawing order, which
                // is restored here from the order the letters were drawn in.
                var drawingOrder = new Dictionary<Letter, int>(ReferenceEqualityComparer.Instance);
                for (int i = 0; i < page.Letters.Count; i++)
                {
                    drawingOrder[page.Letters[i]] = i;
                }
                List<Word> words = page.GetWords(NearestNeighbourWordExtractor.Instance)
                    .Where(word => word.Letters.Any(IsDrawn))
                    .OrderBy(word => word.Letters.Min(letter => drawingOrder.GetValueOrDefault(letter, int.MaxValue)))
                    .Select(word => ToWord(word, page.Rotation.Value, cropBox.Width, cropBox.Height))
                    .ToList();

                yield return new PageWords(page.Number, words, page.Rotation.Value, cropBox.Width, cropBox.Height);
            }
        }

        private static Word ToWord(UglyToad.PdfPig.Content.Word word, int rotate, double cropWidth, double cropHeight)
        {
            List<Letter> letters = word.Letters.Where(IsDrawn).ToList();
            List<GlyphBox> boxes = letters.Select(letter => new GlyphBox(letter.GlyphRectangleLoose, rotate, cropWidth, cropHeight)).ToList();
            List<Character> characters = letters
                .Select((letter, i) => new Character(DecomposeLigature(letter.Value), boxes[i].ToOrientedRectangle()))
                .ToList();
            // The word runs from the first glyph's start to the last glyph's end, along the first
            // glyph's direction.
            GlyphBox first = boxes[0];
            GlyphBox last = boxes[boxes.Count - 1];
            double angle = first.Angle;
            double width = (last.TopRight.X - first.TopLeft.X) * Math.Cos(angle) + (last.TopRight.Y - first.TopLeft.Y) * Math.Sin(angle);
            var rectangle = new OrientedRectangle(first.TopLeft.X, first.TopLeft.Y, width, boxes.Max(box => box.Height), angle);

            return new Word(string.Concat(characters.Select(c => c.UnicodeData)), rectangle, characters);
        }

        private static bool IsDrawn(Letter letter)
        {
            return !string.IsNullOrWhiteSpace(letter.Value);
        }

        /// <summary>
        /// A ligature glyph such as "ﬁ" (U+FB00 to U+FB06) becomes its letters ("fi").
        /// </summary>
        private static string DecomposeLigature(string value)
        {
            return value.Length == 1 && value[0] >= '\uFB00' && value[0] <= '\uFB06'
                ? value.Normalize(NormalizationForm.FormKC)
                : value;
        }

        public void Dispose()
        {
            document.Dispose();
        }
    }
}
