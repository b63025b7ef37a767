/*
 * Holds one page's index data as parallel lists, where position i in Values pairs with position i
 * in IndexedLocations, and turns positions into IndexValue objects on demand.
 */
using IxdeLia.Index.Processor.Utils;
using System.Collections.Generic;
using System.Linq;

namespace IxdeLia.Index.Processor.Models
{
    class IndexForPage<T>
    {
        private List<IndexValue<T>> indexValues;

        internal List<IndexedLocation> IndexedLocations { get; set; }
        internal List<T> Values { get; set; }
        internal int Count { get; set; }
        internal int PageNumber { get; set; }
        internal HashSet<IndexedLocation> NotInMainOrientation { get; set; }


        internal List<IndexValue<T>> ToIndexValues()
        {
            // The full list covers positions 0 to Count-1 and is built once, then cached, so later
            // changes to Values, IndexedLocations or Count do not show up in it.
            if (indexValues == null) 
                indexValues = ToIndexValues(Enumerable.Range(0, Count).ToList());
            return indexValues;
        }
        internal List<IndexValue<T>> ToIndexValues(IEnumerable<int> indexes)
        {
            return indexes.Select(i => GetIndexValue(i)).ToList();
        }
        internal IndexValue<T> GetIndexValue(int index)
        {
            return new IndexValue<T>
            {
                Value = Values[index],
                IndexedLocation = IndexedLocations[index],
                Rectangle = IndexedLocations[index].ToRectangleF()
            };
        }
    }
}
