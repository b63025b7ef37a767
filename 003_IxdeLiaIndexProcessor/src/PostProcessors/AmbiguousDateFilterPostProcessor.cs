/*
 * Removes the minority reading of ambiguous dates from a document's date index when one day-month
 * order clearly dominates among its unambiguous dates. Process counts European and American
 * locations, tries to keep American first and tries European only if that attempt does not apply.
 * A successful TryFilter replaces the collection's DateIndex, drops discarded locations from
 * NotInMainOrientation and recounts the fields.
 */
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using System;
using System.Collections.Generic;

namespace IxdeLia.Index.Processor.PostProcessors
{
    internal class AmbiguousDateFilterPostProcessor : IIndexPostProcessor
    {
        private IndexCollection indexCollection;

        /// <summary>
        /// Counts of typed locations at unambiguous dates only, leaving out written-month
        /// locations; set by CountDateFormats and passed into TryFilter.
        /// </summary>
        private int europeanDateCounter;
        private int americanDateCounter;

        public void Process(IndexCollection indexCollectionForDocument)
        {
            if (indexCollectionForDocument == null)
            {
                throw new ArgumentNullException(nameof(indexCollectionForDocument));
            }

            indexCollection = indexCollectionForDocument;

            CountDateFormats();

            // At most one filter runs: a successful American attempt skips the European one, and
            // the predominance rule cannot hold in both directions at once.
            if (!TryFilter(americanDateCounter, europeanDateCounter, typeof(IndexedAmericanDateLocation)))
            {
                TryFilter(europeanDateCounter, americanDateCounter, typeof(IndexedEuropeanDateLocation));
            }

        }

        private bool TryFilter(int tryKeepTypeCount, int tryRemoveTypeCount, Type typeToKeep)
        {
            if (!IsTypeToKeepPredominant(tryKeepTypeCount, tryRemoveTypeCount))
            {
                return false;
            }
            var dateIndex = new DateIndex(indexCollection);
            foreach (var (date, list) in indexCollection.DateIndex.Index)
            {
                var resultList = new List<IndexedLocation>();
                foreach (var location in list)
                {
                    // Kept are locations whose date is not ambiguous, those of the kept type or
                    // with a written month, and those where day equals month, since both readings
                    // then give the same date; with American kept, an ambiguous European location
                    // with day 3 and month 4 is dropped.
                    if (!DateUtils.IsDateAmbiguous(date, location))
                    {
                        resultList.Add(location);
                    }
                    else if (location.GetType() == typeToKeep || location is IndexedWrittenMonthDateLocation)
                    {
                        resultList.Add(location);
                    }
                    else if (date.Day == date.Month)
                    {
                        resultList.Add(location);
                    }
                    else
                    {
                        // A dropped location is also removed from NotInMainOrientation, so that
                        // collection holds no entry missing from the new index.
                        indexCollection.NotInMainOrientation.Remove(location);
                    }
                }

                // Dates whose locations were all dropped get no key in the new index.
                if (resultList.Count > 0)
                {
                    dateIndex.Index[date] = resultList;
                }
            }
            indexCollection.DateIndex = dateIndex;

            // Recounting keeps the counters matching the replaced index.
            CountDateFormats();

            return true;
        }

        private void CountDateFormats()
        {
            europeanDateCounter = 0;
            americanDateCounter = 0;

            foreach (var (date, locations) in indexCollection.DateIndex.Index)
            {
                if (DateUtils.IsDateAmbiguous(date))
                {
                    continue;
                }

                foreach (var location in locations)
                {
                    if (location is IndexedWrittenMonthDateLocation)
                    {
                        continue;
                    }

                    if (location is IndexedEuropeanDateLocation)
                    {
                        europeanDateCounter++;
                    }
                    else if (location is IndexedAmericanDateLocation)
                    {
                        americanDateCounter++;
                    }
                }
            }
        }

        private bool IsTypeToKeepPredominant(int tryKeepTypeCount, int tryRemoveTypeCount)
        {
            // Example: 20 American against 5 European gives 6 > 5 and 20 > 10, so American is
            // kept; 20 against 6 fails because 6 is not above 6.
            return tryKeepTypeCount * 0.3 > tryRemoveTypeCount && tryKeepTypeCount > 10;
        }
    }
}
