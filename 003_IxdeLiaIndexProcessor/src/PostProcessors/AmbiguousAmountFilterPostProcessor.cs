/*
 * Decides from one document's amount index whether its clear amounts lean European or American.
 * When one format clearly wins, it rewrites every ambiguous amount location into that format.
 * Process stores the collection, CountAmountFormats fills the three counters from the overall
 * index, and ReparseAmounts then reads those counters through DetermineFormat for both the overall
 * and the no-partials dictionary. The rebuilt dictionaries are copied into a new AmountIndex that
 * replaces the collection's one.
 */
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace IxdeLia.Index.Processor.PostProcessors
{
    internal class AmbiguousAmountFilterPostProcessor : IIndexPostProcessor
    {
        /// <summary>
        /// Minimum share a format needs among the European plus American locations; with 8 European
        /// and 2 American the European share is 0.8, which passes.
        /// </summary>
        private static readonly double AMOUNT_SHARE_THRESHOLD = 0.66;
        /// <summary>
        /// At least this many locations of one format are required, so one or two clear amounts
        /// never decide the document.
        /// </summary>
        private static readonly int ABSOLUT_MINIMUM_THRESHOLD = 3;
        /// <summary>
        /// Minimum ratio of a format's count to the ambiguous count; for example 3 European against
        /// 400 ambiguous gives 0.0075 and fails.
        /// </summary>
        private static readonly double RELATIVE_MINIMUM_THRESHOLD = 0.01;
        private IndexCollection indexCollection;
        /// <summary>
        /// Set by CountAmountFormats and read by HasEnoughCount, so they describe the collection
        /// counted in the latest Process call.
        /// </summary>
        private int europeanAmountCounter;
        private int americanAmountCounter;
        /// <summary>
        /// Counts every location that is neither European nor American, whatever its concrete type.
        /// </summary>
        private int ambiguousAmountCounter;

        public void Process(IndexCollection indexCollectionForDocument)
        {
            indexCollection = indexCollectionForDocument ?? throw new ArgumentNullException(nameof(indexCollectionForDocument));
            CountAmountFormats();
            ReparseAmounts();
        }

        private void ReparseAmounts()
        {
            // Reparsed entries are written by key into a fresh AmountIndex built from the
            // collection; keys absent from the reparsed dictionaries keep whatever that
            // constructor put there.
            var amountIndex = new AmountIndex(indexCollection);

            // Both dictionaries are reparsed against the same counters, so the overall and
            // no-partials indexes agree on the chosen format.
            var newOverallIndexes = ReparseAmounts(indexCollection.AmountIndex.Index, false);
            var newNoPartialsIndex = ReparseAmounts(indexCollection.AmountIndex.NoPartialsIndex, true);

            foreach (var (newDecimal, newList) in newOverallIndexes)
            {
                amountIndex.Index[newDecimal] = newList;
            }

            foreach (var (newDecimal, newList) in newNoPartialsIndex)
            {
                amountIndex.NoPartialsIndex[newDecimal] = newList;
            }

            indexCollection.AmountIndex = amountIndex;
        }

        private Dictionary<decimal, List<IndexedLocation>> ReparseAmounts(Dictionary<decimal, List<IndexedLocation>> currentIndexes, bool isNoPartial)
        {
            if (!DetermineFormat(out var determinedFormat))
            {
                // Without a decided format the input dictionary itself is returned, leaving
                // ambiguous locations untouched.
                return currentIndexes;
            }

            var newIndexes = new Dictionary<decimal, List<IndexedLocation>>();
            foreach (var (newDecimal, list) in currentIndexes)
            {
                foreach (var item in list)
                {
                    // An ambiguous location is replaced by a typed location built from it, takes
                    // the chosen reading's text and moves to that reading's decimal key, where it
                    // may join unambiguous locations of the same value.
                    if (item is IndexedAmbiguousAmountLocation ambiguousAmountLocation)
                    {
                        IndexedLocation location;
                        AmountValue value;
                        if (determinedFormat == AmountIndex.NumberFormat.AMERICAN)
                        {
                            location = new IndexedAmericanAmountLocation(ambiguousAmountLocation);
                            value = ambiguousAmountLocation.AmericanDecimal;
                        }
                        else
                        {
                            location = new IndexedEuropeanAmountLocation(ambiguousAmountLocation);
                            value = ambiguousAmountLocation.EuropeanDecimal;
                        }
                        location.Text = value.TextValue;
                        newIndexes.UpsertElement(value.Decimal, location);
                    }
                    else
                    {
                        // Every other location keeps its original key.
                        newIndexes.UpsertElement(newDecimal, item);
                    }
                }
            }

            return newIndexes;
        }

        private void CountAmountFormats()
        {
            europeanAmountCounter = 0;
            americanAmountCounter = 0;
            ambiguousAmountCounter = 0;
            // Only the overall index is counted; the no-partials index does not influence the
            // decision.
            foreach (var (_, locations) in indexCollection.AmountIndex.Index)
            {
                foreach (var location in locations)
                {
                    if (location is IndexedEuropeanAmountLocation)
                    {
                        europeanAmountCounter++;
                    }
                    else if (location is IndexedAmericanAmountLocation)
                    {
                        americanAmountCounter++;
                    }
                    else
                    {
                        ambiguousAmountCounter++;
                    }
                }
            }
        }

        private bool DetermineFormat(out AmountIndex.NumberFormat format)
        {
            // Both formats can never pass together, because their shares of the European plus
            // American total add up to 1 and each must reach 0.66.
            if (HasEnoughCount(europeanAmountCounter))
            {
                format = AmountIndex.NumberFormat.EUROPEAN;
                return true;
            }
            else if (HasEnoughCount(americanAmountCounter))
            {
                format = AmountIndex.NumberFormat.AMERICAN;
                return true;
            }
            else
            {
                format = AmountIndex.NumberFormat.EUROPEAN;
                return false;
            }
        }

        private bool HasEnoughCount(int count)
        {
            // Double division keeps zero denominators from throwing: with no ambiguous locations
            // the total share is infinity and passes, and a zero count already fails the absolute
            // minimum.
            var numberFormatShare = count * 1.0 / (europeanAmountCounter + americanAmountCounter);
            var totalAmountShare = count * 1.0 / ambiguousAmountCounter;
            // Example: 8 European, 2 American and 50 ambiguous give 8 >= 3, 8 / 10 = 0.8 >= 0.66
            // and 8 / 50 = 0.16 >= 0.01, so European is chosen.
            return
                    count >= ABSOLUT_MINIMUM_THRESHOLD
                    && numberFormatShare >= AMOUNT_SHARE_THRESHOLD
                    && totalAmountShare >= RELATIVE_MINIMUM_THRESHOLD
                ;
        }
    }
}
