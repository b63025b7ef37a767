/*
 * Treats two indexed locations as equal when they share the same document reference, page number
 * and all four edges; a null on either side is never equal, even when both are null. The hash uses
 * the document's file name with the page and edges, so equal locations always hash alike.
 */
using System.Collections.Generic;
using QualeZo.Models.Documents;

using HashCode = System.HashCode;
using IndexedLocation = IxdeLia.Index.Processor.Models.IndexedLocation;

namespace QualeZo.Indexes
{
    public class IndexedLocationCustomComparer : IEqualityComparer<IndexedLocation>
    {
        public bool Equals(IndexedLocation x, IndexedLocation y)
        {
            if (x == null || y == null)
            {
                return false;
            }
            if (x.Document == y.Document && x.PageNumber == y.PageNumber && x.Left.Equals(y.Left) && x.Right.Equals(y.Right) && x.Top.Equals(y.Top))
            {
                return x.Bottom.Equals(y.Bottom);
            }
            return false;
        }

        public int GetHashCode(IndexedLocation obj) => HashCode.Combine(obj.Document.FileName, obj.PageNumber, obj.Left, obj.Top, obj.Right, obj.Bottom);
    }
}
