/*
 * Carries the state an index needs while processing a sentence: document, page, rotation, the
 * culture used to write values, and the current character range and index type used to build
 * locations. It also keeps the last location created, for linking, and dictionaries of the amounts
 * and dates found. Subclasses turn the range into a location in CreateIndexedLocation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;

namespace IxdeLia.Index.Processor.Index
{
    abstract class BaseIndexContext
    {
        internal IDocument Document { get; set; }

        internal int PageNumber { get; set; }

        internal IndexType IndexType { get; set; }

        internal IndexedLocation PreviousLocation { get; set; }

        internal bool TextIsInMainRotation { get; set; } = true;

        internal int TextRotation { get; set; }

        protected int start;

        protected int length;

        internal CultureInfo WriteCulture { get; private set; }

        internal CultureInfo UserCulture { get; private set; }

        internal Dictionary<decimal, List<IndexedLocation>> IndexedAmounts { get; set; } = new Dictionary<decimal, List<IndexedLocation>>();

        internal Dictionary<DateTime, List<IndexedLocation>> IndexedDates { get; set; } = new Dictionary<DateTime, List<IndexedLocation>>();

        protected BaseIndexContext(CultureInfo writeCulture, CultureInfo userCulture)
        {
            WriteCulture = writeCulture;
            UserCulture = userCulture;
        }

        internal void SetIndexType(IndexType type)
        {
            IndexType = type;
        }

        /// <summary>
        /// -1 means leave unchanged, so one value can be updated alone: SetStringRange(length: 5)
        /// keeps start. Neither field can be set to -1 through this method.
        /// </summary>
        internal void SetStringRange(int start = -1, int length = -1)
        {
            if (start != -1) this.start = start;
            if (length != -1) this.length = length;
        }

        public abstract IndexedLocation CreateIndexedLocation();
    }
}
