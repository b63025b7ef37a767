/*
 * Removes amounts whose boxes overlap a date's box on the same page, so a span indexed as a date
 * is dropped from the amount index. The date and amount indexes are first regrouped by page, then
 * each amount on a page that also has dates is tested against every date there. Matches are
 * deleted from both the main and no-partials amount maps, and matches removed from the main map
 * also leave the shared NotInMainOrientation set.
 */
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using IxdeLia.Index.Processor.Index;
using System;

namespace IxdeLia.Index.Processor.PostProcessors
{
    class CrossIndexOverlapRemovalPostProcessor : IIndexPostProcessor
    {
        public void Process(IndexCollection indexCollectionForDocument)
        {
            // With no dates nothing can overlap, so the whole pass is skipped.
            if (indexCollectionForDocument.DateIndex.Index.Count == 0)
                return;
            Dictionary<int, IndexForPage<DateTime>> dateIndex = indexCollectionForDocument.DateIndex.Index.SortIndexByPage(indexCollectionForDocument.NotInMainOrientation);
            Dictionary<int, IndexForPage<decimal>> amountIndex = indexCollectionForDocument.AmountIndex.Index.SortIndexByPage(indexCollectionForDocument.NotInMainOrientation);
            Dictionary<int, IndexForPage<decimal>> noPartialsIndex = indexCollectionForDocument.AmountIndex.NoPartialsIndex.SortIndexByPage(indexCollectionForDocument.NotInMainOrientation);
            // Pages are keyed by page number, and only pages present in both the amount and date
            // views are examined.
            foreach (int pageKey in amountIndex.Keys)
            {
                if (dateIndex.ContainsKey(pageKey))
                {

                    List<IndexValue<DateTime>> dates = dateIndex[pageKey].ToIndexValues();
                    foreach (IndexValue<decimal> amountIndexValue in amountIndex[pageKey].ToIndexValues())
                    {
                        // Only amounts below 100000000 are candidates here, so larger amounts stay
                        // even when they overlap a date; the no-partials loop below has no such
                        // limit.
                        if (amountIndexValue.Value < 100000000
                            && dates.Any(dateIndexValue => OverlapsIndexedLocation(amountIndexValue.IndexedLocation, dateIndexValue.IndexedLocation, 0.5)))
                        {
                            indexCollectionForDocument.AmountIndex.Index[amountIndexValue.Value].Remove(amountIndexValue.IndexedLocation);
                            if (indexCollectionForDocument.NotInMainOrientation.Contains(amountIndexValue.IndexedLocation))
                            {
                                indexCollectionForDocument.NotInMainOrientation.Remove(amountIndexValue.IndexedLocation);
                            }
                            // A value whose location list becomes empty is dropped from the map,
                            // so later lookups by that value find no key.
                            if (indexCollectionForDocument.AmountIndex.Index[amountIndexValue.Value].Count == 0)
                            {
                                indexCollectionForDocument.AmountIndex.Index.Remove(amountIndexValue.Value);
                            }
                        }
                    }
                    // The no-partials pass reuses this page's dates and runs only when the page
                    // has no-partials entries.
                    if (noPartialsIndex.ContainsKey(pageKey))
                    foreach (IndexValue<decimal> amountIndexValue in noPartialsIndex[pageKey].ToIndexValues())
                    {
                        if (dates.Any(dateIndexValue => OverlapsIndexedLocation(amountIndexValue.IndexedLocation, dateIndexValue.IndexedLocation, 0.5)))
                        {
                            indexCollectionForDocument.AmountIndex.NoPartialsIndex[amountIndexValue.Value].Remove(amountIndexValue.IndexedLocation);
                            if (indexCollectionForDocument.AmountIndex.NoPartialsIndex[amountIndexValue.Value].Count == 0)
                            {
                                indexCollectionForDocument.AmountIndex.NoPartialsIndex.Remove(amountIndexValue.Value);
                            }
                        }
                    }
                    
                }

            }
        }

        /// <summary>
        /// Compares rectangles through RectanglesOverlap with the caller's fraction, 0.5 in this
        /// class; a null second location never matches, and coordinatesOnly skips the page check so
        /// boxes on different pages can be compared.
        /// </summary>
        bool OverlapsIndexedLocation(IndexedLocation a, IndexedLocation b, double overlapFraction, bool coordinatesOnly = false)
        {
            if (b == null)
                return false;
            if (!coordinatesOnly && a.PageNumber != b.PageNumber)
            {
                return false;
            }
            return a.ToRectangleF().RectanglesOverlap(b.ToRectangleF(), overlapFraction);
        }
    }
}
