using IxdeLia.Index.Processor.Models;
using System;
using System.Collections.Generic;

namespace IxdeLia.Index.Processor.Search
{
    class IndexedLocationCustomComparer : IEqualityComparer<IndexedLocation>
    {
        private const float EPSILON = 0.0001f;

        private bool FloatsEqual(float a, float b)
        {
            return Math.Abs(a - b) < EPSILON;
        }

        public bool Equals(IndexedLocation a, IndexedLocation b)
        {
            if (a == null || b == null) return false;
            return a.Document == b.Document && a.PageNumber == b.PageNumber &&
                FloatsEqual(a.Left, b.Left) && FloatsEqual(a.Right, b.Right) &&
                FloatsEqual(a.Top, b.Top) && FloatsEqual(a.Bottom, b.Bottom);
        }

        /// <summary>
        /// Only the document and page are hashed: Equals takes coordinates within EPSILON as equal,
        /// so they must not change the hash.
        /// </summary>
        public int GetHashCode(IndexedLocation obj)
        {
            return (obj.Document.FileName, obj.PageNumber).GetHashCode();
        }
    }
}
