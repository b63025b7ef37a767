/*
 * Merges every dash-like character except the triangle into one hyphen key of the string index. It
 * then decides which hyphens inside table data areas should also be indexed as the amount zero.
 * Before that decision, negative amounts that overlap a date are removed from both amount indexes,
 * so they cannot block a hyphen. A hyphen becomes zero only if it lies inside a table's data
 * bounds, is not spaced like a delimiter, does not sit inside another string like an underscore,
 * and does not intersect a remaining negative amount. Process throws unless the document's
 * DocumentTables has been assigned beforehand, and it changes the index collection in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IxdeLia.Index.Processor.Models;
using System.Linq;
using IxdeLia.Index.Processor.PostProcessors;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Utils;
using IxdeLia.Index.Processor;

namespace QualeZo.Indexes.PostProcessors
{
    public class HyphenIndexPostProcessor : IIndexPostProcessor
    {
        /// <summary>
        /// Largest gap, in the locations' coordinate units, at which a neighbouring string still
        /// counts as touching the hyphen; the gap must be strictly below it.
        /// </summary>
        private const int DELIMETER_HYPHEN_DISTANCE_THRESHOLD = 5;
        /// <summary>
        /// Single key under which all dash variants end up after SanitizeHyphens.
        /// </summary>
        private const string HYPHEN = "-";

        private readonly IDocument document;

        public HyphenIndexPostProcessor(IDocument document)
        {
            this.document = document;
        }

        public void Process(IndexCollection indexCollectionForDocument)
        {
            // Checked up front because ReplaceHyphensWithZeros reads DocumentTables.Tables without
            // a null check on DocumentTables itself.
            if (document.DocumentTables is null)
            {
                throw new ArgumentException("document must have DocumentTables set.");
            }
            
            // Merging must run first, so the zero pass finds every dash variant under the HYPHEN
            // key.
            SanitizeHyphens(indexCollectionForDocument);
            ReplaceHyphensWithZeros(document, indexCollectionForDocument);
        }

        /// <summary>
        /// Collects the locations of each dash key into a set and deletes those keys. The set drops
        /// repeats as judged by IndexedLocation equality, and the result is stored under HYPHEN.
        /// </summary>
        private void SanitizeHyphens(IndexCollection indexCollectionForDocument)
        {
            var stringIndex = indexCollectionForDocument.StringIndex;

            var allHyphens = new HashSet<IndexedLocation>();

            foreach (var hyphenLikeCharacter in StringUtils.AllDashes.Without("△"))
            {
                if (stringIndex.Index.ContainsKey(hyphenLikeCharacter))
                {
                    foreach (var hyphenWithType in stringIndex.Index[hyphenLikeCharacter])
                    {
                        allHyphens.Add(hyphenWithType);
                    }

                    // Removing here does not disturb the loop, which enumerates the dash list
                    // rather than the dictionary.
                    stringIndex.Index.Remove(hyphenLikeCharacter);
                }
            }

            // With no dash found, no HYPHEN key is created, so the zero pass returns early.
            if (allHyphens.Any())
            {
                stringIndex.Index.Add(HYPHEN, allHyphens.ToList());
            }
        }

        private void ReplaceHyphensWithZeros(IDocument document, IndexCollection indexCollectionForDocument)
        {
            var stringIndexDict = indexCollectionForDocument.StringIndex.Index;
            // Exits when there are no hyphens or no tables, leaving the amount indexes untouched,
            // including any negatives that overlap dates.
            if (!stringIndexDict.ContainsKey(HYPHEN) || document.DocumentTables.Tables == null ||
                !document.DocumentTables.Tables.Any())
            {
                return;
            }

            // Page set used to restrict tables, negative amounts and strings to pages that
            // actually contain a hyphen.
            var pagesWithHyphen = stringIndexDict[HYPHEN]
                .Select(x => x.PageNumber).Distinct().ToHashSet();

            var tableBoundsByPage = new Dictionary<int, List<RectangleF>>();
            // Tables maps page number to that page's tables, so the values are flattened and then
            // filtered by page.
            var tablesWithHyphen = document.DocumentTables.Tables.SelectMany(kvp => kvp.Value)
                .Where(t => pagesWithHyphen.Contains(t.PageNumber));


            foreach (var table in tablesWithHyphen)
            {
                tableBoundsByPage.UpsertElement(table.PageNumber, table.GetDataBounds());
            }

            //sanitize Amount and NoPartialsIndexes from negatives that could be dates
            SanitizeNegativeIndexesInAmountIndexes(indexCollectionForDocument);

            // Built after the date sanitising, so a negative that was removed for overlapping a
            // date no longer stops a hyphen from becoming zero.
            var negativeAmountsByPage = new Dictionary<int, List<RectangleF>>();
            var negativeAmounts = indexCollectionForDocument.AmountIndex.NoPartialsIndex
                .Where(kvp => kvp.Key < 0)
                .SelectMany(kvp => kvp.Value)
                .Where(i => pagesWithHyphen.Contains(i.PageNumber));
            foreach (var negativeAmount in negativeAmounts)
            {
                var page = negativeAmount.PageNumber;
                if (!negativeAmountsByPage.ContainsKey(page))
                {
                    negativeAmountsByPage.Add(page, new List<RectangleF>());
                }

                negativeAmountsByPage[page].Add(negativeAmount.ToRectangleF());
            }

            // Includes the hyphens themselves, which is why the neighbour checks skip the hyphen's
            // own location. Every hyphen page gets an entry, so later lookups by a hyphen's page
            // cannot miss.
            var stringIndexPerPage = indexCollectionForDocument.StringIndex.Index
                .SelectMany(i => i.Value)
                .Where(i => pagesWithHyphen.Contains(i.PageNumber))
                .GroupBy(i => i.PageNumber).ToDictionary(i => i.Key, i => i.ToList());
            
            // Only AmountIndex is changed inside this loop, so enumerating the string index's
            // hyphen list stays valid.
            foreach (var hyphen in stringIndexDict[HYPHEN])
            {
                if (ShouldBeIndexedAsZero(tableBoundsByPage, stringIndexPerPage, negativeAmountsByPage, document.DocumentTables.Tables, hyphen))
                {
                    // A fresh location copied from the hyphen is added under key 0 in both amount
                    // indexes, so zero lookups find it with or without partials.
                    indexCollectionForDocument.AmountIndex.NoPartialsIndex.UpsertElement(0, new IndexedLocation(hyphen));
                    indexCollectionForDocument.AmountIndex.Index.UpsertElement(0, new IndexedLocation(hyphen));
                }
            }
        }
        
        /// <summary>
        /// Applies three gates in order: the hyphen must sit wholly inside some table's data bounds
        /// on its page, must be neither a delimiter nor an underscore, and must not intersect a
        /// negative amount, which would make it that number's minus sign.
        /// </summary>
        private static bool ShouldBeIndexedAsZero(Dictionary<int, List<RectangleF>> tableBoundsByPage,
            Dictionary<int, List<IndexedLocation>> stringIndexPerPage,
            Dictionary<int, List<RectangleF>> negativeAmountsByPage, 
            Dictionary<int, List<Table>> tablesPerPage, IndexedLocation hyphenLocation)
        {
            var page = hyphenLocation.PageNumber;
            var locationRectangle = hyphenLocation.ToRectangleF();

            if (!(tableBoundsByPage.ContainsKey(page) && tableBoundsByPage[page].Any(rect => rect.Contains(locationRectangle))))
            {
                return false;
            }

            if (IsDelimiter(stringIndexPerPage[page], hyphenLocation, tablesPerPage) || IsUnderscore(hyphenLocation, stringIndexPerPage[page]))
            {
                return false;
            }

            return !(negativeAmountsByPage.ContainsKey(page) &&
                    negativeAmountsByPage[page].Any(negativeAmountLocation => locationRectangle.IntersectsWith(negativeAmountLocation)));
        }

        /// <summary>
        /// True when some table on the location's page has a column whose cells are all AmountCell
        /// and whose combined cell rectangle overlaps the location by the 0.9 measure.
        /// </summary>
        private static bool IsInAmountColumn(Dictionary<int, List<Table>> tables, IndexedLocation location)
        {
            if (tables.TryGetValue(location.PageNumber, out var tablesOnPage))
            {
                foreach (var table in tablesOnPage)
                {
                    foreach (var column in table.Columns)
                    {
                        var columnBounds = column.Cells.Select(c => c.Rectangle).Union();
                        if (column.Cells.All(c => c is AmountCell) &&
                            columnBounds.RectanglesOverlap(location.ToRectangleF(), 0.9F))
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }
        /// <summary>
        /// Looks for same-line strings (more than 0.9 vertical overlap) on each side. The left
        /// candidate with the greatest Left and the right one with the smallest Left are taken.
        /// Example: a left word ending at 100 and a hyphen starting at 103 gives a gap of 3, which
        /// is below 5. The hyphen is a delimiter when it touches on both sides, as in a range, or
        /// touches on the left only and lies outside an all-amount column.
        /// </summary>
        private static bool IsDelimiter(ICollection<IndexedLocation> stringIndexPerPage, IndexedLocation hyphenLocation, Dictionary<int, List<Table>> tables)
        {
            var nearestWordOnLeft = stringIndexPerPage
                .Where(i => hyphenLocation.ToRectangleF().YOverlapMoreThan(i.ToRectangleF(), 0.9F) && i.Right < hyphenLocation.Left && i != hyphenLocation)
                .OrderBy(l => l.Left).LastOrDefault();

            var isSeparatedByNonSpace = nearestWordOnLeft != null && hyphenLocation.Left - nearestWordOnLeft.Right < DELIMETER_HYPHEN_DISTANCE_THRESHOLD;

            var nearestWordToRight = stringIndexPerPage
                .Where(i => hyphenLocation.ToRectangleF().YOverlapMoreThan(i.ToRectangleF(), 0.9F) && i.Left > hyphenLocation.Right && i != hyphenLocation)
                .OrderBy(l => l.Left).FirstOrDefault();

            var isSeparatedByNonSpaceOnRight = nearestWordToRight != null && nearestWordToRight.Left - hyphenLocation.Right < DELIMETER_HYPHEN_DISTANCE_THRESHOLD;


            return isSeparatedByNonSpace && isSeparatedByNonSpaceOnRight ||
                   isSeparatedByNonSpace && !IsInAmountColumn(tables, hyphenLocation);
        }

        /// <summary>
        /// True when another string overlaps the hyphen by more than 0.5 horizontally and 0.4
        /// vertically, and the hyphen's Top falls strictly between that string's Top and Bottom.
        /// Example: a string spanning Top 10 to Bottom 20 and a hyphen with Top 15 qualifies.
        /// </summary>
        private static bool IsUnderscore(IndexedLocation hyphenLocation, ICollection<IndexedLocation> stringIndexPerPage)
        {
            return stringIndexPerPage.Any(i =>
            {
                return i != hyphenLocation && hyphenLocation.ToRectangleF().XOverlapMoreThan(i.ToRectangleF(), 0.5F) && hyphenLocation.ToRectangleF().YOverlapMoreThan(i.ToRectangleF(), 0.4F) &&
                       ((hyphenLocation.Top - i.Top > 0F) && hyphenLocation.Top < i.Bottom);
            });
        }

        /// <summary>
        /// Scans only the negative keys of Index. Locations overlapping a date are removed from
        /// both Index and NoPartialsIndex under the same key. Emptied keys are dropped after the
        /// loop, because removing dictionary keys while enumerating it would throw.
        /// </summary>
        private void SanitizeNegativeIndexesInAmountIndexes(IndexCollection indexCollectionForDocument)
        {
            var updatedKeys = new List<decimal>();
            foreach (var negativeKeyAndIndexedLocations in indexCollectionForDocument.AmountIndex.Index.Where(i => i.Key < 0))
            {
                var locationsForRemoval = new List<IndexedLocation>();
                foreach (var indexedLocation in negativeKeyAndIndexedLocations.Value)
                {
                    if (OverlapsWithADate(indexCollectionForDocument, indexedLocation))
                    {
                        locationsForRemoval.Add(indexedLocation);
                    }
                }

                if (locationsForRemoval.Any())
                {
                    updatedKeys.Add(negativeKeyAndIndexedLocations.Key);
                }
                // Called even when nothing matched; an empty list makes it a no-op.
                RemoveIndexedLocations(indexCollectionForDocument, negativeKeyAndIndexedLocations.Key, locationsForRemoval);
            }

            RemoveKeysWithNoIndexedLocations(indexCollectionForDocument, updatedKeys);
        }

        /// <summary>
        /// Removes each location from the key's list in both indexes, skipping an index that lacks
        /// the key.
        /// </summary>
        private void RemoveIndexedLocations(IndexCollection indexCollectionForDocument, decimal key,
            List<IndexedLocation> locationsForRemoval)
        {
            foreach (var toRemove in locationsForRemoval)
            {
                if (indexCollectionForDocument.AmountIndex.Index.ContainsKey(key))
                {
                    indexCollectionForDocument.AmountIndex.Index[key].Remove(toRemove);
                }

                if (indexCollectionForDocument.AmountIndex.NoPartialsIndex.ContainsKey(key))
                {
                    indexCollectionForDocument.AmountIndex.NoPartialsIndex[key].Remove(toRemove);
                }
            }
        }

        /// <summary>
        /// Deletes a key only from an index where its list has become empty, so a key still holding
        /// locations in one index survives there.
        /// </summary>
        private void RemoveKeysWithNoIndexedLocations(IndexCollection indexCollectionForDocument,
            List<decimal> updatedKeys)
        {
            foreach (var key in updatedKeys)
            {
                if (indexCollectionForDocument.AmountIndex.Index.ContainsKey(key) &&
                    !indexCollectionForDocument.AmountIndex.Index[key].Any())
                {
                    indexCollectionForDocument.AmountIndex.Index.Remove(key);
                }

                if (indexCollectionForDocument.AmountIndex.NoPartialsIndex.ContainsKey(key) &&
                    !indexCollectionForDocument.AmountIndex.NoPartialsIndex[key].Any())
                {
                    indexCollectionForDocument.AmountIndex.NoPartialsIndex.Remove(key);
                }
            }
        }

        /// <summary>
        /// Takes all date locations on the target's page that overlap it vertically by more than
        /// 0.5 and keeps only the one with the greatest Left. Only that single date is tested
        /// against the target, with the 0.20 threshold, so another overlapping date further left is
        /// never checked.
        /// </summary>
        private bool OverlapsWithADate(IndexCollection indexCollectionForDocument, IndexedLocation target)
        {
            var dateToTheLeft = indexCollectionForDocument.DateIndex.Index.Values.SelectMany(d => d)
                .Where(i => i.PageNumber == target.PageNumber &&
                            target.ToRectangleF().YOverlapMoreThan(i.ToRectangleF(), 0.5F) &&
                            i != target)
                .OrderBy(l => l.Left).LastOrDefault();

            if (dateToTheLeft != null && target.OverlapsIndexedLocation(dateToTheLeft, 0.20F, true))
            {
                return true;
            }

            return false;
        }
    }
}
