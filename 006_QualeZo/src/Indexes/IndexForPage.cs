/*
 * Holds one page's index results as two parallel lists, Values and IndexedLocations, where
 * position i in one belongs to position i in the other. It turns them into IndexValue records or
 * into a value-to-locations dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Documents;

namespace QualeZo.Indexes
{
    public class IndexForPage<T>
    {
        List<IndexValue<T>> indexValues;

        public List<IndexedLocation> IndexedLocations { get; set; }
        public List<T> Values { get; set; }
        public int Count { get; set; }
        public int PageNumber { get; set; }
        public IDocument Document { get; set; }
        public HashSet<IndexedLocation> NotInMainOrientation { get; set; }

        public List<IndexValue<T>> ToIndexValues()
        {
            // Builds positions 0 to Count-1 once and caches the result, so later changes to
            // Values, IndexedLocations or Count are not seen by this overload.
            if (indexValues == null)
            {
                var indexes = Enumerable.Range(0, Count).ToList();
                indexValues = ToIndexValues(indexes);
            }

            return indexValues;
        }
        
        public List<IndexValue<T>> ToIndexValues(IEnumerable<int> indexes)
        {
            return indexes.Select(i => GetIndexValue(i)).ToList();
        }

        public IndexValue<T> GetIndexValue(int index)
        {
            return new IndexValue<T>
            {
                Value = Values[index],
                IndexedLocation = IndexedLocations[index],
                Rectangle = IndexedLocations[index].ToRectangleF()
            };
        }
        
        public IDictionary<T, List<IndexedLocation>> ToDictionary()
        {
            // For Values [5, 7, 5] this yields 5 → [location 0, location 2] and 7 → [location 1].
            // A null value throws, because dictionary keys cannot be null.
            return Values
                .Select((value, index) => new { value, index })
                .GroupBy(x => x.value)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(x => IndexedLocations[x.index]).ToList()
                );
        }
    }
}
