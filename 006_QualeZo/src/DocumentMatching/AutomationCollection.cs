/*
 * Holds the index locations found for a set of automation inputs, one inner list per input, in the
 * order they were added. Count gives the number of inputs, and TotalLocationsFound adds up the
 * sizes of all inner lists. For example, inputs with 2, 0 and 3 locations give Count 3 and
 * TotalLocationsFound 5. CountShouldBe (1 by default), ShouldMatchAll and FoundAll are plain
 * settable flags.
 */
using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.DocumentMatching
{
    public class AutomationCollection
    {
        /// <summary>
        /// Represents the number of automation inputs inside this collection.
        /// </summary>
        public int Count => IndexedLocationsForInputs.Count;

        /// <summary>
        /// Represents the total number of locations found.
        /// </summary>
        public int TotalLocationsFound
        {
            get
            {
                var sum = 0;
                foreach (var indexedLocations in IndexedLocationsForInputs)
                {
                    sum += indexedLocations.Count;
                }

                return sum;
            }
        }

        public List<List<IndexedLocation>> IndexedLocationsForInputs { get; }

        public int CountShouldBe { get; set; } = 1;
        public bool ShouldMatchAll { get; set; }
        public bool FoundAll { get; set; }

        public AutomationCollection(List<List<IndexedLocation>> indexedLocationsForInputs = null)
        {
            // A list passed in is kept as the same reference, so Add also changes the caller's
            // list; only null gets a fresh empty list.
            IndexedLocationsForInputs = indexedLocationsForInputs ?? new List<List<IndexedLocation>>();
        }

        public void Add(List<IndexedLocation> indexedLocations)
        {
            IndexedLocationsForInputs.Add(indexedLocations);
        }
    }
}
