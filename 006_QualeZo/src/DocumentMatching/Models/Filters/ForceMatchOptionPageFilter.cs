/*
 * Collects, for one page of one document, which match parameters were found there and at which
 * indexed locations. It also tracks the single table row that holds the most distinct parameters.
 * Callers fill the two lists and offer candidate rows through SetTableRowIfHighestMatchCount, and
 * AllIndexedLocations flattens the per-parameter locations into one list.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Utils;
using System.Collections.Generic;

namespace QualeZo.DocumentMatching.Models.Filters
{
    public class ForceMatchOptionPageFilter
    {
        public Document Document { get; set; }
        public int PageNumber { get; set; }
        public List<MatchParameter> DistinctMatchParameters { get; set; }
        public List<MatchParameterIndexedLocations> MatchParameterIndexedLocations { get; set; }
        public ForceMatchOptionRowFilter TableRowFilter { get; set; } // null if no single row matches more than 1 parameters

        public int DistinctMatchParameterCount
        {
            get
            {
                return DistinctMatchParameters.Count;
            }
        }

        /// <summary>
        /// Builds a new list on every read by concatenating each parameter's locations in list
        /// order. A location shared by two parameters appears twice, and changing the returned list
        /// does not change the filter.
        /// </summary>
        public List<IndexedLocation> AllIndexedLocations
        {
            get
            {
                var filteredIndexedLocations = new List<IndexedLocation>();
                foreach (MatchParameterIndexedLocations mpIndexedLocations in MatchParameterIndexedLocations)
                {
                    filteredIndexedLocations.AddRange(mpIndexedLocations.IndexedLocations);
                }
                return filteredIndexedLocations;
            }
        }

        public ForceMatchOptionPageFilter(Document document, int pageNumber)
        {
            this.Document = document;
            this.PageNumber = pageNumber;
            this.MatchParameterIndexedLocations = new List<MatchParameterIndexedLocations>();
            this.DistinctMatchParameters = new List<MatchParameter>();
        }

        /// <summary>
        /// Replaces the stored row only when matchCount is strictly higher, so on a tie the first
        /// row offered stays. Rows offered with counts 2, 2 and 3 leave the third row stored, while
        /// 2 then 2 keeps the first. The location list is stored as given, not copied.
        /// </summary>
        public void SetTableRowIfHighestMatchCount(RowOrColumn row, int matchCount, List<IndexedLocation> indexedLocations)
        {
            if (TableRowFilter == null || (TableRowFilter != null && TableRowFilter.DistinctMatchParameterCount < matchCount))
            {
                TableRowFilter = new ForceMatchOptionRowFilter()
                {
                    DistinctMatchParameterCount = matchCount,
                    IndexedLocations = indexedLocations,
                    Row = row,
                };
            }
        }
    }

    public class ForceMatchOptionRowFilter
    {
        public RowOrColumn Row { get; set; }
        public int DistinctMatchParameterCount { get; set; }
        public List<IndexedLocation> IndexedLocations { get; set; } = new List<IndexedLocation>();
    }

    public class MatchParameterIndexedLocations
    {
        public MatchParameter MatchParameter { get; set; }
        public List<IndexedLocation> IndexedLocations { get; set; }

        public MatchParameterIndexedLocations(MatchParameter matchParameter, List<IndexedLocation> indexedLocations)
        {
            this.MatchParameter = matchParameter;
            // A null list becomes an empty one, so IndexedLocations can be enumerated without a
            // null check, as AllIndexedLocations does.
            this.IndexedLocations = indexedLocations ?? new List<IndexedLocation>();
        }
    }

}
