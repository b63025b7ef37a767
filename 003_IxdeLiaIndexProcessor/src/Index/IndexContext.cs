/*
 * Holds the page and its characters for one piece of text being indexed, and turns the range set
 * by an index into an IndexedLocation. CreateIndexedLocation clamps the range and measures the
 * characters' bounding box in page coordinates. It also rebuilds their text using SpacesAfter and
 * links each new location to the previous one through Next. Copy produces a context with the same
 * page data and range.
 */
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IxdeLia.Index.Processor.Index
{
    internal class IndexContext : BaseIndexContext
    {
        internal IPage Page { get; set; }

        internal List<IPdfCharacter> Characters { get; set; }

        /// <summary>
        /// Positions in Characters after which a space is written when the text is rebuilt.
        /// </summary>
        internal HashSet<int> SpacesAfter { get; set; }

        /// <summary>
        /// When true, the range may span several lines, so the box comes from the outermost
        /// characters rather than the first and last ones.
        /// </summary>
        internal bool IndexingJoinedSentence { get; set; }

        internal IndexContext(CultureInfo writeCulture, CultureInfo userCulture, IPage page) : base(writeCulture, userCulture)
        {
            Page = page;
            PageNumber = page.PageNumber;
        }

        /// <summary>
        /// The copy shares the same Characters and SpacesAfter instances, and PreviousLocation is
        /// not assigned here.
        /// </summary>
        internal IndexContext Copy()
        {
            IndexContext newContext = new IndexContext(WriteCulture, UserCulture, Page)
            {
                Document = Document,
                Characters = Characters,
                SpacesAfter = SpacesAfter,
                TextIsInMainRotation=TextIsInMainRotation,
                TextRotation=TextRotation,
                IndexedAmounts=IndexedAmounts,
                IndexedDates=IndexedDates
            };
            newContext.SetStringRange(start, length);
            newContext.SetIndexType(IndexType);

            return newContext;
        }

        public override IndexedLocation CreateIndexedLocation()
        {
            // The start must point inside Characters, and a length that runs past the end is
            // shortened: with 10 characters, start 8 and length 5 give length 2.
            if (Characters.Count < start + 1 || start < 0)
                throw new InvalidOperationException("Start position out of range.");
            if (Characters.Count < start + length)
                length = Characters.Count - start;

            IndexedLocation result = null;

            if (!IndexingJoinedSentence)
            {
                // On a single line, the first and last characters bound the whole range.
                IPdfCharacter firstChar = Characters[start];
                IPdfCharacter lastChar = Characters[start + length - 1];

                result = CreateIndexedLocationFromCharacters(firstChar, lastChar);
            }
            else
            {
                // Picks the characters with the smallest Y, the lowest bottom edge, the smallest X
                // and the rightmost right edge.
                List<IPdfCharacter> characters = Characters.Skip(start).Take(length).ToList();
                IPdfCharacter minY = characters.Aggregate((min, c) => (min == null || c.Rectangle.Y < min.Rectangle.Y ? c : min));
                IPdfCharacter maxY = characters.Aggregate((max, c) => (max == null || c.Rectangle.Y + c.Rectangle.Height > max.Rectangle.Y + max.Rectangle.Height ? c : max));
                IPdfCharacter minX = characters.Aggregate((min, c) => (min == null || c.Rectangle.X < min.Rectangle.X ? c : min));
                IPdfCharacter maxX = characters.Aggregate((max, c) => (max == null || c.Rectangle.X + c.Rectangle.Width > max.Rectangle.X + max.Rectangle.Width ? c : max));

                result = CreateIndexedLocationFromCharacters(minY, maxY, minX, maxX);
            }

            if (length > 0)
            {
                result.Text = CharactersToString();
            }

            if (PreviousLocation != null)
            {
                // Chains the locations created by this context in the order they were created.
                PreviousLocation.Next = result;
            }
            PreviousLocation = result;
            result.Angle = TextRotation;
            return result;
        }

        private string CharactersToString()
        {
            // The capacity allows for every possible space.
            StringBuilder builder = new StringBuilder(length + (SpacesAfter?.Count ?? 0));
            for (int i = start; i < start + length; i++)
            {
                builder.Append(Characters[i].UnicodeData);
                if (SpacesAfter?.Contains(i) ?? false)
                    builder.Append(' ');
            }
            // Trim removes a space appended after the last character.
            return builder.ToString().Trim();
        }

        /// <summary>
        /// Gathers the corner points of each character's oriented rectangle and takes their
        /// axis-aligned bounds. It then converts those bounds to a top-left rectangle for the
        /// page's rotation and size.
        /// </summary>
        private IndexedLocation CreateIndexedLocationFromCharacters(params IPdfCharacter[] characters)
        {
            (float x1, float y1, float x2, float y2) = PdfUtils.ConvertPointsToCoordinates(characters.SelectMany(c => PdfUtils.ExtractPointsFromOrientedRectangle(c.Rectangle)));
            RectangleF rect = PdfUtils.GenerateTopLeftRectRetrievalFunc(Page.Rotate, Page.Height, Page.Width).Invoke(new RectangleF(x1, y1, x2 - x1, y2 - y1));
            return new IndexedLocation(Document, Page.PageNumber, rect.Left, rect.Top, rect.Width, rect.Height, IndexType);
        }
    }
}
