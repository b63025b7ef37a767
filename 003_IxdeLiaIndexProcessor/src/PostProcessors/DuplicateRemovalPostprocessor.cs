/*
 * Removes repeated date hits: within each date's location list, locations on the same page with
 * identical rectangles are grouped, and all but the first of each group are deleted.
 */
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using System.Linq;

namespace IxdeLia.Index.Processor.PostProcessors
{
    class DuplicateRemovalPostProcessor : IIndexPostProcessor
    {
        public void Process(IndexCollection indexCollectionForDocument)
        {
            if (indexCollectionForDocument.DateIndex.Index.Count == 0)
                return;
            foreach (var (date, indexLocList) in indexCollectionForDocument.DateIndex.Index)
            {
                var duplicates = indexLocList.Select(i => (i, i.ToRectangleF()))
                    .GroupBy(indexRect => (indexRect.Item1.PageNumber, indexRect.Item2))
                    .Where(group => group.Count() > 1)
                    .ToList();
                // Skip(1) keeps the first location of each group; e.g. three identical boxes on
                // page 2 leave one.
                foreach (var (indexLoc, _) in duplicates.SelectMany(g => g.Skip(1))) {
                    indexCollectionForDocument.DateIndex.Index[date].Remove(indexLoc);
                }
            }
        }
    }
}
