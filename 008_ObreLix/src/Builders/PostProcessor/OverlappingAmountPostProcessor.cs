/*
 * Replaces amount matches whose text swallows a smaller overlapping amount with the smaller one.
 * Process works page by page. FindOverlappingIndexes pairs each amount with the first other amount
 * whose location overlaps it. If that other amount's text contains this one's and is wider, it is
 * marked too long and this one is marked correct. Too-long locations are then removed from both
 * the full and the no-partials amount indexes, and correct ones are added to the no-partials index
 * if they are not already there.
 */
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;
using QualeZo.Indexes;
using QualeZo.Models.Documents;
using QualeZo.Utils;
using System.Collections.Generic;
using System.Linq;

namespace ObreLix.Builders.PostProcessor
{
    public class OverlappingAmountPostProcessor : IIndexPostProcessor
    {
        /// <summary>
        /// Targets with this many digits or fewer are treated as space-separated fragments and are
        /// never kept as the correct part; "345" (three digits) is skipped, while "1345" (four) is
        /// not.
        /// </summary>
        private const int MAX_DIGIT_SPACE_SEPARATED_VALUE = 3;
        private readonly IDocument document;

        public OverlappingAmountPostProcessor(IDocument _document)
        {
            document = _document;
        }

        public void Process(IndexCollection indexCollectionForDocument)
        {
            if (indexCollectionForDocument.AmountIndex.Index.Count == 0)
                return;

            // Pages are built from the full Index, so an amount that exists only there can still
            // be promoted into NoPartialsIndex.
            IndexForPage<decimal>[] amountIndexForPages = IndexUtils.SortIndexByPage(indexCollectionForDocument.AmountIndex.Index, indexCollectionForDocument.NotInMainOrientation, document);

            foreach (var amountIndexForPage in amountIndexForPages)
            {
                List<IndexValue<decimal>> amountIndexes = amountIndexForPage.ToIndexValues();

                (List<IndexValue<decimal>> tooLongIndexes, List<IndexValue<decimal>> correctIndexes) = FindOverlappingIndexes(amountIndexes);

                RemoveIndexesInAmountIndexes(indexCollectionForDocument, tooLongIndexes);
                AddAmountInNoPartialsIndex(indexCollectionForDocument, correctIndexes);
            }
        }

        private (List<IndexValue<decimal>>, List<IndexValue<decimal>>) FindOverlappingIndexes(List<IndexValue<decimal>> amountIndexes)
        {
            List<IndexValue<decimal>> tooLongIndexes = new();
            List<IndexValue<decimal>> correctIndexes = new();

            foreach (var amountIndex in amountIndexes)
            {
                // Each amount is compared with every other amount on its page, so the work grows
                // with the square of their count. Only the first overlap found at tolerance 0.001
                // is used, even if a later one would qualify.
                var overlappingIndex = amountIndexes
                    .FirstOrDefault(ai => ai.IndexedLocation.OverlapsIndexedLocation(amountIndex.IndexedLocation, 0.001) && ai != amountIndex);

                // Example: a target reading "150.00" (five digits) overlapped by a wider location
                // reading "150.00 EUR" marks the wider one too long and keeps the target. A target
                // reading "150" would leave the pair untouched. A too-long index reached from
                // several targets is listed more than once.
                if (overlappingIndex != null && !IsSpaceSeparated(amountIndex.IndexedLocation.Text) && ContainsTargetIndex(overlappingIndex.IndexedLocation, amountIndex.IndexedLocation))
                {
                    tooLongIndexes.Add(overlappingIndex);
                    correctIndexes.Add(amountIndex);
                }
            }
            return (tooLongIndexes, correctIndexes);
        }

        private bool IsSpaceSeparated(string targetIndex)
        {
            // Only digits are counted, so spaces, separators and signs never push a fragment over
            // the limit.
            return targetIndex.Count(char.IsDigit) <= MAX_DIGIT_SPACE_SEPARATED_VALUE;
        }

        private bool ContainsTargetIndex(IndexedLocation overlappingIndex, IndexedLocation targetIndex)
        {
            // Containing the text is not enough on its own: the overlapping location must also be
            // strictly wider, which rules out two equal-width matches of the same text.
            return overlappingIndex.Text.Contains(targetIndex.Text) && overlappingIndex.Width > targetIndex.Width;
        }

        private void RemoveIndexesInAmountIndexes(IndexCollection indexCollectionForDocument, List<IndexValue<decimal>> indexes)
        {
            foreach (var tooLongIndex in indexes)
            {
                // Removal is by location, so other locations of the same amount are kept; the
                // amount itself is dropped only when no location is left.
                if (indexCollectionForDocument.AmountIndex.Index.TryGetValue(tooLongIndex.Value, out var locations))
                {
                    locations.Remove(tooLongIndex.IndexedLocation);
                    if (locations.Count == 0)
                        indexCollectionForDocument.AmountIndex.Index.Remove(tooLongIndex.Value);
                }
                if (indexCollectionForDocument.AmountIndex.NoPartialsIndex.TryGetValue(tooLongIndex.Value, out var noPartialsLocations))
                {
                    noPartialsLocations.Remove(tooLongIndex.IndexedLocation);
                    if (noPartialsLocations.Count == 0)
                        indexCollectionForDocument.AmountIndex.NoPartialsIndex.Remove(tooLongIndex.Value);
                }
            }
        }

        /// <summary>
        /// Adds each correct location under its amount. The entry is created when the amount is
        /// missing, and locations already listed are skipped, so a repeated location is not added
        /// twice.
        /// </summary>
        private void AddAmountInNoPartialsIndex(IndexCollection indexCollectionForDocument, List<IndexValue<decimal>> indexes)
        {
            // Some correct indexes are already in the NoPartialsIndex, issue arrises when an index is already in separated form.
            foreach (var correctIndex in indexes)
            {
                if (!indexCollectionForDocument.AmountIndex.NoPartialsIndex.ContainsKey(correctIndex.Value))
                    indexCollectionForDocument.AmountIndex.NoPartialsIndex.Add(correctIndex.Value, [correctIndex.IndexedLocation]);
                else if (!indexCollectionForDocument.AmountIndex.NoPartialsIndex[correctIndex.Value].Contains(correctIndex.IndexedLocation))
                    indexCollectionForDocument.AmountIndex.NoPartialsIndex[correctIndex.Value].Add(correctIndex.IndexedLocation);
            }
        }
    }
}
