/*
 * Relates snips and indexed locations by page geometry: same-line checks, center distances, and
 * queries that pick the index entries overlapping a snip. A snip's rectangle is passed through its
 * page's rotation function from the document before comparison, while indexed-location rectangles
 * are used as stored. The three public queries share one private filter and differ only in the
 * overlap fractions they pass, or in switching both axes to NumberUtils.CoordsOverlapWithMaximum.
 * Query results are ordered top to bottom, then left to right.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Utils
{
    public static class SnipUtils
    {
        // These are the minimum overlaps we need for contributors to be included in a value
        private const double MIN_OVERLAP_FRAC_Y = 0.5;
        private const double MIN_OVERLAP_FRAC_X = 0.1;

        /// <summary>
        /// A different document or page gives false; otherwise the stored rectangles must overlap
        /// vertically by the 0.5 fraction, with no rotation applied.
        /// </summary>
        public static bool IndexedLocationsOnSameLine(IndexedLocation locationA, IndexedLocation locationB, Document doc)
        {
            if (locationA.Document != locationB.Document || locationA.PageNumber != locationB.PageNumber)
            {
                return false;
            }

            var rect1 = locationA.ToRectangleF();
            var rect2 = locationB.ToRectangleF();

            return RectanglesOverlapVertically(rect1, rect2);
        }

        /// <summary>
        /// Snips are matched by FileName and PageNumber, and both rectangles go through the
        /// rotation of snipA's page before the 0.5 vertical overlap test.
        /// </summary>
        public static bool SnipsOnSameLine(Snip snipA, Snip snipB, IDocument doc)
        {
            if (snipA.FileName != snipB.FileName || snipA.PageNumber != snipB.PageNumber)
            {
                return false;
            }

            Func<RectangleF, RectangleF> rotationFunc = doc.GetPageRotation(snipA.PageNumber).RotationFunction;
            var rect1 = rotationFunc(snipA.ToRectangleF());
            var rect2 = rotationFunc(snipB.ToRectangleF());

            return RectanglesOverlapVertically(rect1, rect2);
        }

        private static bool RectanglesOverlapVertically(RectangleF rectA, RectangleF rectB)
        {
            bool y = NumberUtils.CoordsOverlap(rectA.Top, rectA.Bottom, rectB.Top, rectB.Bottom, MIN_OVERLAP_FRAC_Y);
            return y;
        }

        /// <summary>
        /// Returns (Euclidean distance, |dx|, |dy|) from the location's center to the point; e.g.
        /// left 0, top 0, width 10, height 4 puts the center at (5,2), so the point (8,6) gives (5,
        /// 3, 4).
        /// </summary>
        public static (double, double, double) GetDistanceForIndexedLocation(IndexedLocation indexedLocation, PointF point)
        {
            double locationCenterX = indexedLocation.Left + (indexedLocation.Width / 2f);
            double locationCenterY = indexedLocation.Top + (indexedLocation.Height / 2f);
            var xDiff = Math.Abs(locationCenterX - point.X);
            var yDiff = Math.Abs(locationCenterY - point.Y);
            return (Math.Sqrt(Math.Pow(Math.Abs(xDiff), 2) + Math.Pow(Math.Abs(yDiff), 2)), xDiff, yDiff);
        }

        /// <summary>
        /// Returns (left, top, right, bottom), with right and bottom computed as position plus
        /// size.
        /// </summary>
        public static (float, float, float, float) RectangleFToCoordinates(this RectangleF r)
        {
            float xOne = r.Left;
            float yOne = r.Top;
            float xTwo = r.Left + r.Width;
            float yTwo = r.Top + r.Height;
            return (xOne, yOne, xTwo, yTwo);
        }

        /*
         * Get all the IndexedLocations from an index that are at least partially inside a given 
         * snip and returns an IEnumerable that has format(<IndexedLocation, RectangleF, T>).
         */
        public static IEnumerable<(IndexedLocation, RectangleF, T)> GetIndexedLocationsWithinSnip<T>(IDictionary<T, List<IndexedLocation>> index, Snip snip, IDocument document)
        {
            // Default query with a horizontal overlap fraction of 0.1 and a vertical one of 0.5.
            return GetIndexedLocationsWithinSnip(index, snip, document, MIN_OVERLAP_FRAC_X, MIN_OVERLAP_FRAC_Y);
        }
        public static IEnumerable<(IndexedLocation, RectangleF, T)> GetIndexedLocationsWithinSnipWithMaximumHeight<T>(IDictionary<T, List<IndexedLocation>> index, Snip snip, IDocument document)
        {
            // The zero fractions have no effect here, because useMaximums routes both axes to
            // CoordsOverlapWithMaximum.
            return GetIndexedLocationsWithinSnip(index, snip, document, 0, 0, true);
        }
        public static IEnumerable<(IndexedLocation, RectangleF, T)> GetIndexedLocationsFullyWithinSnip<T>(IDictionary<T, List<IndexedLocation>> index, Snip snip, IDocument document)
        {
            // Raises the horizontal fraction to 0.95 and keeps the usual 0.5 vertical one.
            return GetIndexedLocationsWithinSnip(index, snip, document, 0.95f, MIN_OVERLAP_FRAC_Y);
        }
        private static IEnumerable<(IndexedLocation, RectangleF, T)> GetIndexedLocationsWithinSnip<T>(IDictionary<T, List<IndexedLocation>> index,
                                    Snip snip,
                                    IDocument document,
                                    double minXOverlap,
                                    double minYOverlap,
                                    bool useMaximums = false)
        {
            // Any null argument yields an empty list instead of throwing.
            if (index == null || snip == null || document == null)
            {
                return new List<(IndexedLocation, RectangleF, T)>();
            }

            // Only the snip rectangle is rotated; each location's rectangle is compared as stored.
            Func<RectangleF, RectangleF> rotationFunc = document.GetPageRotation(snip.PageNumber).RotationFunction;

            var snipRectangle = rotationFunc(snip.ToRectangleF());
            // Flattens the dictionary into (key, location) pairs, keeps those on the snip's page
            // whose document FileName equals the given document's, then filters on x and y overlap
            // and sorts by Top, then Left. A location listed under two keys appears twice. The
            // query is deferred, so it runs again on each enumeration and reads the index as it is
            // at that time.
            return index.SelectMany(kvp => kvp.Value.Select(loc => (kvp.Key, loc))).
                Where(tuple => tuple.Item2.PageNumber == snip.PageNumber && document.FileName == tuple.Item2.Document.FileName).
                Select(tuple => (tuple.Item2, tuple.Item2.ToRectangleF(), tuple.Key)).
                Where(tuple => useMaximums
                            ? NumberUtils.CoordsOverlapWithMaximum(tuple.Item2.Left, tuple.Item2.Right, snipRectangle.Left, snipRectangle.Right)
                            : NumberUtils.CoordsOverlap(tuple.Item2.Left, tuple.Item2.Right, snipRectangle.Left, snipRectangle.Right, minXOverlap)).
                Where(tuple => useMaximums
                            ? NumberUtils.CoordsOverlapWithMaximum(tuple.Item2.Top, tuple.Item2.Bottom, snipRectangle.Top, snipRectangle.Bottom)
                            : NumberUtils.CoordsOverlap(tuple.Item2.Top, tuple.Item2.Bottom, snipRectangle.Top, snipRectangle.Bottom, minYOverlap)).
                OrderBy(tuple => tuple.Item2.Top).
                ThenBy(tuple => tuple.Item2.Left);
        }
    }
}
