using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Documents;
using System;
using System.Collections.Generic;

namespace QualeZo.Utils
{
    /// <summary>
    /// Compares first by horizontal offset, then by arbitrary line offset!
    /// </summary>
    class IndexLineComparer : IComparer<IndexedLocation>
    {
        private readonly int allowedLineOffset;
        private readonly IDocument document;
        private readonly IndexWordComparer indexWordComparer;

        public IndexLineComparer(int allowedLineOffset, IDocument document)
        {
            this.allowedLineOffset = allowedLineOffset;
            indexWordComparer = new IndexWordComparer(document);
            this.document = document;
        }

        /// <summary>
        /// Gets the <b>Upper and Lower</b> boundaries of the indexed location, rotated to match its rotation on the display.
        /// </summary>
        private (float, float) GetRotatedBorders(IndexedLocation location)
        {
            // The borders are rotated so that a smaller value means higher on the display.
            // Negating the values keeps that order for pages turned 90 and 180 degrees.
            switch (document.GetPageRotation(location.PageNumber).GetRoundedRotation())
            {
                case 90:
                    return (-location.Left, -location.Right);
                case 180:
                    return (-location.Bottom, -location.Top);
                case 270:
                    return (location.Right, location.Left);
                default:
                    return (location.Top, location.Bottom);
            }
        }

        /// <summary>
        /// Compares the given locations.
        /// If their upper or lower bounds are within some vertical offset, 
        /// we consider them to be on the same line, and we compare them by their horizontal offset.
        /// Otherwise, we compare them by their vertical offset.
        /// </summary>
        /// <returns>
        /// We compare the top of x to the top of y first. 
        /// If the bottom of x is lower than the bottom of y, we Should return -1, if it is higher, we should return 1.
        /// But the display gets rotated dependent on the page rotation.
        /// The display gets rotated into the (-pi, pi) angle space. We should likewise return -1 if the bottom of x is higher on the display.
        /// </returns>
        public int Compare(IndexedLocation x, IndexedLocation y)
        {
            (float xUpper, float xLower) = GetRotatedBorders(x);
            (float yUpper, float yLower) = GetRotatedBorders(y);

            // consider aligned on horizontal if within the allowed line offset of either upper / lower bounds
            bool alignedOnHorizontal = Math.Abs(xUpper - yUpper) < allowedLineOffset || Math.Abs(xLower - yLower) < allowedLineOffset;

            // Being close at either the upper or the lower edge counts as the same line. Because
            // of this the relation is not transitive, so sorting a long run of words can give an
            // order that is not stable.
            if (alignedOnHorizontal)
            {
                return indexWordComparer.Compare(x, y);
            }

            // if not compare vertically using the lower values respectively
            if (xLower < yLower)
            {
                return -1;
            }
            // Equal lower edges also return 1, so comparing a location with itself returns 1
            // rather than 0 whenever the two are not aligned.
            return 1;
        }
    }
}
