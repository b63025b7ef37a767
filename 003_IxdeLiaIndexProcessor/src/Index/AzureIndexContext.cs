/*
 * Turns a character range into an IndexedLocation with a position and text for a sequence of OCR
 * words. The range set with SetStringRange counts positions in the words' texts joined without
 * spaces. CreateIndexedLocation checks and clamps that range, derives a bounding rectangle from
 * the covered words and their pixel widths, rebuilds the text with spaces at word boundaries, and
 * links the result after the previous location. Copy produces a context that starts its own chain.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;

namespace IxdeLia.Index.Processor.Index
{
    class AzureIndexContext : BaseIndexContext
    {
        /// <summary>
        /// Joined without separators, these texts define the coordinate space of start and length.
        /// </summary>
        internal List<IWord> Words { get; set; }

        internal AzureIndexContext(CultureInfo writeCulture, CultureInfo userCulture) : base(writeCulture, userCulture)
        {
        }

        /// <summary>
        /// Shares Document and the Words list by reference and copies range, type, page and
        /// rotation. PreviousLocation isn't copied, and IndexedAmounts and IndexedDates start as
        /// new empty dictionaries, so locations made from the copy don't link to this context's.
        /// </summary>
        internal AzureIndexContext Copy()
        {
            var newContext = new AzureIndexContext(WriteCulture, UserCulture)
            {
                Document = Document,
                Words = Words,
                PageNumber = PageNumber,
                TextIsInMainRotation = TextIsInMainRotation,
                TextRotation = TextRotation
            };

            newContext.SetStringRange(start, length);
            newContext.SetIndexType(IndexType);

            return newContext;
        }

        public override IndexedLocation CreateIndexedLocation()
        {
            var sumStringLength = Words.Sum(words => words.Text.Length);

            // start must fall inside the joined text, so an empty word list always throws.
            if (sumStringLength < start + 1 || start < 0)
            {
                throw new System.Exception("SnipForSentence startIndex out of range.");
            }

            // Clamping writes back to the field, so the shortened length persists for later calls.
            // With total 8, start 6 and length 5, length becomes 2.
            if (sumStringLength < start + length)
            {
                length = sumStringLength - start;
            }

            var rectangle = CalculateRectangleFromWords();

            var loc = new IndexedLocation(Document, PageNumber, rectangle.Left, rectangle.Top, rectangle.Width,
                rectangle.Height, IndexType);

            loc.Text = CalculateTextFromWords();
            
            // Links locations in creation order within this context.
            if (PreviousLocation != null) PreviousLocation.Next = loc;

            PreviousLocation = loc;
            loc.Angle = TextRotation;

            return loc;
        }

        /// <summary>
        /// Rebuilds the text from the joined characters rather than slicing each word. For words
        /// "EUR" and "12,50" with start 0 and length 5, boundaries sit at 2 and 7, giving "EUR 12".
        /// A space appended after the range's last character is trimmed.
        /// </summary>
        private string CalculateTextFromWords()
        {
            // azure ocr sometimes has space in the word, so we will not find the .Text in each word according to the start and length
            // therefore we will need to compute the text by our self
            var joined = string.Join("", Words.Select(word => word.Text));
            var expectedSpaces = new HashSet<int>(); // find the positions where a space should follow by finding the last character of each word
            var sum = 0;
            foreach (var word in Words)
            {
                sum += word.Text.Length;
                expectedSpaces.Add(sum - 1);
            }

            var text = new StringBuilder(length + Words.Count - 1);

            for (var i = start; i < start + length; i++)
            {
                text.Append(joined[i]);
                if (expectedSpaces.Contains(i)) // if a space should follow this char, we can add a space in the string since the tokenization was wrong
                {
                    text.Append(' ');
                }
            }

            return text.ToString().Trim();
        }
        /// <summary>
        /// Walks the words with a running offset. The word holding start opens the used list and
        /// gives skipValueFront; every following word is added; and the word holding the range's
        /// end gives skipValueLength, the number of its characters covered. For "AB" and "CD" with
        /// start 1 and length 2, skipValueFront is 1 and skipValueLength is 1.
        /// </summary>
        private RectangleF CalculateRectangleFromWords()
        {
            var usedWords = new List<IWord>();
            var skipValueFront = 0;
            var skipValueLength = 0;

            var sumStringLength = 0;
            foreach (var word in Words)
            {
                var beforeLength = sumStringLength;
                var afterLength = sumStringLength + word.Text.Length;

                if (usedWords.Count != 0)
                {
                    usedWords.Add(word);
                }
                else if (start < afterLength && start >= beforeLength) // if start is in this word
                {
                    usedWords.Add(word);
                    skipValueFront = start - beforeLength;
                }

                if (start + length <= afterLength)
                {
                    skipValueLength = word.Text.Length - (afterLength - (start + length));
                    break;
                }
                sumStringLength += word.Text.Length;
            }

            var union = RectangleFUtils.Union(usedWords.Select(word => word.Rectangle));


            // The left edge is moved right from the union's left by the width of the first
            // skipValueFront characters of the first word.
            var distanceFront = (float)StringUtils.GetDistanceUntilChar(usedWords.First().Text, usedWords.First().Rectangle.Width, skipValueFront);

            var distanceBack = 0f;
            if (usedWords.Count > 1)
            {
                // StringUtils.GetDistanceUntilChar does not work if there are spaces, since there can be spaces around in the image
                // so we calculate it manually
                var strBuilder = new StringBuilder(usedWords.Sum(w => w.Text.Length) + usedWords.Count - 1);
                // Width spans the words plus the pixel gaps between them, each gap standing for
                // one space. total counts every earlier word plus its space, and skipValueLength
                // of the last word. With "AB" at 10–30 and "CD" at 40–60, the string is "AB CD",
                // the width 50 and total 4.
                double totalWidth = 0;
                var total = 0;

                for (var i = 0; i < usedWords.Count; i++)
                {
                    strBuilder.Append(usedWords[i].Text);
                    totalWidth += usedWords[i].Rectangle.Width;

                    if (i != usedWords.Count - 1)
                    {
                        strBuilder.Append(" "); // there is a space in between
                        totalWidth += usedWords[i + 1].Rectangle.Left - usedWords[i].Rectangle.Right;
                        total += usedWords[i].Text.Length + 1;
                    }
                    else
                    {
                        total += skipValueLength;
                    }
                }

                distanceBack = (float)StringUtils.GetDistanceUntilChar(strBuilder.ToString(), totalWidth, total);
            }
            else
            {
                distanceBack = (float)StringUtils.GetDistanceUntilChar(usedWords.Last().Text, usedWords.Last().Rectangle.Width,
                    skipValueLength);
            }
            // Both edges are measured from the union's left; top and bottom span every used word.
            var left = union.Left + distanceFront;
            var right = union.Left + distanceBack;
            var top = usedWords.Min(w => w.Rectangle.Top);
            var bottom = usedWords.Max(w => w.Rectangle.Bottom);
            return new RectangleF(left, top, right - left, bottom - top);
        }
    }
}
