using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Documents;
using System.Collections.Generic;

namespace QualeZo.Utils
{
    /// <summary>
    /// Compares first by horizontal offset!
    /// </summary>
    class IndexWordComparer : IComparer<IndexedLocation>
    {
        private readonly IDocument document;

        public IndexWordComparer(IDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Gets the <b>Left</b> boundary of the indexed location, rotated to match its rotation on the display.
        /// </summary>
        private float GetRotatedLeft(IndexedLocation location)
        {
            // Returns the edge that appears leftmost on the display for the page's rotation,
            // negated where needed so that smaller values come first.
            switch (document.GetPageRotation(location.PageNumber).GetRoundedRotation())
            {
                case 90:
                    return location.Top;
                case 180:
                    return -location.Right;
                case 270:
                    return -location.Bottom;
                default:
                    return location.Left;
            }
        }

        public int Compare(IndexedLocation x, IndexedLocation y)
        {
            float xLeft = GetRotatedLeft(x);
            float yLeft = GetRotatedLeft(y);

            return xLeft.CompareTo(yLeft);
        }
    }
}
