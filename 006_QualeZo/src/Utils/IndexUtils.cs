/*
 * Regroups key-to-locations indexes by document and page, and answers layout questions about the
 * located boxes on a page. Each index maps a key to the IndexedLocation boxes where it was found.
 * The sort helpers turn that into per-page buckets: IndexForPage objects holding parallel Values
 * and IndexedLocations lists, or nested filename, page and key dictionaries. The line helpers
 * collect or group boxes by vertical overlap. PageHasTwoColumnLayout reports a gap position as
 * centerLine, and the column-aware lookup, ordering and distance helpers take that value, with -1
 * meaning a single column. FindIndexTypeForSnip weighs the IBAN, date and amount hits inside a
 * snip against all string hits.
 */
using IxdeLia.Index.Processor;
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
    public static class IndexUtils
    {
        /// <summary>
        /// Buckets each location of the index by its page number, using the page number directly as
        /// the array position. Within a bucket, Values[i] is the key whose location is
        /// IndexedLocations[i], and Count tracks their shared length. Locations from another
        /// document or past the last page are dropped. Percentage entries are also dropped when
        /// filterPercentages is set. The notInMainOrientation set is assigned by reference to every
        /// bucket.
        /// </summary>
        public static IndexForPage<T>[] SortIndexByPage<T>(this IDictionary<T, List<IndexedLocation>> index, HashSet<IndexedLocation> notInMainOrientation, IDocument processorDocument, bool filterPercentages = false)
        {
            // There is one slot per page number from 0 to GetNumPages(), so a 3-page document gets
            // 4 slots and slot 0 holds no entries unless a location reports page 0.
            var processorDocumentWithIndexWithoutMainOrientation = new IndexForPage<T>[processorDocument.GetNumPages() + 1];

            // Every slot is filled before the scan, so each page bucket carries the document
            // reference even when no location lands on it.
            for (int i = 0; i < processorDocumentWithIndexWithoutMainOrientation.Length; i++)
            {
                processorDocumentWithIndexWithoutMainOrientation[i] = new IndexForPage<T>()
                {
                    IndexedLocations = new List<IndexedLocation>(),
                    Values = new List<T>(),
                    Count = 0,
                    PageNumber = i,
                    Document = processorDocument,
                    NotInMainOrientation = notInMainOrientation,
                };
            }

            foreach (var keyValuePair in index)
            {
                foreach (var location in keyValuePair.Value)
                {
                    // A page number equal to GetNumPages() passes this check because the array has
                    // that extra slot.
                    if (location.Document != processorDocument || location.PageNumber > processorDocument.GetNumPages())
                    {
                        continue;
                    }

                    if (filterPercentages && location.IndexType == IndexType.Percentage)
                    {
                        continue;
                    }

                    if (processorDocumentWithIndexWithoutMainOrientation[location.PageNumber] == null)
                    {
                        processorDocumentWithIndexWithoutMainOrientation[location.PageNumber] = new IndexForPage<T>()
                        {
                            IndexedLocations = new List<IndexedLocation>(),
                            Values = new List<T>(),
                            Count = 0,
                            PageNumber = location.PageNumber,
                            NotInMainOrientation = notInMainOrientation,
                        };
                    }

                    // These three updates keep IndexedLocations, Values and Count in step, and
                    // callers read position i from both lists on that basis.
                    processorDocumentWithIndexWithoutMainOrientation[location.PageNumber].IndexedLocations.Add(location);
                    processorDocumentWithIndexWithoutMainOrientation[location.PageNumber].Values.Add(keyValuePair.Key);
                    processorDocumentWithIndexWithoutMainOrientation[location.PageNumber].Count++;
                }
            }

            return processorDocumentWithIndexWithoutMainOrientation;
        }

        /// <summary>
        /// Builds filename, then page, then key, then locations for every indexed document, with
        /// the selector choosing which typed dictionary of the IndexCollection is regrouped. Each
        /// location is handed to UpsertElement under its key on its own page. A page appears only
        /// when at least one location falls on it. Two indexed documents with the same FileName
        /// make Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<string, Dictionary<int, Dictionary<T, List<IndexedLocation>>>> SortIndexByPageAndDocument<T>(IIndexController indexController, Func<IndexCollection, Dictionary<T, List<IndexedLocation>>> selector)
        {
            //filename -> page number -> index on that page
            var stuff = new Dictionary<string, Dictionary<int, Dictionary<T, List<IndexedLocation>>>>();

            foreach (var document in indexController.IndexedDocuments)
            {
                //page number -> index on that page
                var indexSortedByPage = new Dictionary<int, Dictionary<T, List<IndexedLocation>>>();

                foreach (var keyValuePair in selector.Invoke(indexController.GetIndexCollection(document, true)))
                {
                    foreach (var location in keyValuePair.Value)
                    {
                        if (!indexSortedByPage.ContainsKey(location.PageNumber))
                        {
                            indexSortedByPage.Add(location.PageNumber, new Dictionary<T, List<IndexedLocation>>());
                        }

                        indexSortedByPage[location.PageNumber].UpsertElement(keyValuePair.Key, location);
                    }
                }

                stuff.Add(document.FileName, indexSortedByPage);
            }
            return stuff;
        }

        /// <summary>
        /// Follows the same regrouping as SortIndexByPageAndDocument, but pairs each location with
        /// the rectangle from ToRectangleF, computed once here so callers working with rectangles
        /// need not convert again.
        /// </summary>
        public static Dictionary<string, Dictionary<int, Dictionary<T, List<ValueTuple<IndexedLocation, RectangleF>>>>> SortIndexByPageAndRotate<T>(IIndexController indexController, Func<IndexCollection, Dictionary<T, List<IndexedLocation>>> selector)
        {
            //filename -> page number -> index on that page
            var stuff = new Dictionary<string, Dictionary<int, Dictionary<T, List<ValueTuple<IndexedLocation, RectangleF>>>>>();

            foreach (var document in indexController.IndexedDocuments)
            {
                //page number -> index on that page
                var indexSortedByPage = new Dictionary<int, Dictionary<T, List<ValueTuple<IndexedLocation, RectangleF>>>>();

                foreach (var keyValuePair in selector.Invoke(indexController.GetIndexCollection(document, true)))
                {
                    foreach (var location in keyValuePair.Value)
                    {
                        if (!indexSortedByPage.ContainsKey(location.PageNumber))
                        {
                            indexSortedByPage.Add(location.PageNumber, new Dictionary<T, List<ValueTuple<IndexedLocation, RectangleF>>>());
                        }

                        indexSortedByPage[location.PageNumber].UpsertElement(keyValuePair.Key, (location, location.ToRectangleF()));
                    }
                }

                stuff.Add(document.FileName, indexSortedByPage);
            }
            return stuff;
        }

        /// <summary>
        /// Returns the positions 0 to Count-1 of the bucket whose rectangles pass
        /// IntersectsWithPadding against boundsTL with the given padding. The positions fit both
        /// IndexedLocations and Values of the same bucket because the two lists are parallel. An
        /// empty bucket gives an empty list.
        /// </summary>
        public static List<int> GetIndexedLocationsIntersectingBounds(RectangleF boundsTL, IndexForPage<string> stringIndexCurrentPage, float padding = 0)
        {
            var count1 = stringIndexCurrentPage.Count;
            List<int> indexesIntersectingBounds = Enumerable.Range(0, count1).
                Where(i => stringIndexCurrentPage.IndexedLocations[i].ToRectangleF().IntersectsWithPadding(boundsTL, padding: padding)).
                ToList();
            return indexesIntersectingBounds;
        }

        /// <summary>
        /// Merges fromIndex into toIndex key by key with UpsertRange. It then clears Next on every
        /// location in toIndex whose Next target is not itself somewhere in toIndex, so the Next
        /// links stay within the merged index.
        /// </summary>
        public static void CopyIndex<T>(IDictionary<T, List<IndexedLocation>> fromIndex, IDictionary<T, List<IndexedLocation>> toIndex)
        {
            foreach (var keyValuePair in fromIndex)
            {
                toIndex.UpsertRange(keyValuePair.Key, keyValuePair.Value);
            }

            // The set is built after the merge, so a link to a location that came from either
            // index counts as present. Membership uses IndexedLocation's Equals and GetHashCode.
            var allLocations = new HashSet<IndexedLocation>(toIndex.SelectMany(kvp => kvp.Value));
            foreach (var key in toIndex.Keys)
            {
                foreach (var location in toIndex[key])
                {
                    if (location.Next != null && !allLocations.Contains(location.Next))
                    {
                        location.Next = null;
                    }
                }
            }
        }

        /// <summary>
        /// Collects, in bucket order, the values whose boxes share the vertical band of
        /// rectangleOnLine, tested by CoordsOverlap on top and bottom with threshold 0.7. Only the
        /// vertical extent is compared, so a box anywhere across the page width can match.
        /// Locations listed in NotInMainOrientation are skipped before the geometry test.
        /// </summary>
        public static List<IndexValue<T>> GetIndexesOnLine<T>(this IndexForPage<T> indexForPage, RectangleF rectangleOnLine)
        {
            var list = new List<IndexValue<T>>();
            for (int i = 0; i < indexForPage.Count; i++)
            {
                if (indexForPage.NotInMainOrientation.Contains(indexForPage.IndexedLocations[i]))
                {
                    continue;
                }

                var rectangle = indexForPage.IndexedLocations[i].ToRectangleF();
                if (rectangle.Top.CoordsOverlap(rectangle.Bottom, rectangleOnLine.Top, rectangleOnLine.Bottom, 0.7f))
                {
                    list.Add(indexForPage.GetIndexValue(i));
                }
            }
            return list;
        }

        /// <summary>
        /// Splits the locations into lines greedily. The first remaining item seeds a line and
        /// takes every other remaining item whose box strictly contains the seed's vertical middle
        /// between its Top and Bottom. Matched items are removed, so each item lands in exactly one
        /// line. For example, a seed spanning 100 to 120 has middle 110: a box spanning 105 to 125
        /// joins, but one spanning 110 to 130 does not, because the test is strict. Membership
        /// depends only on the seed, so the result can change with input order.
        /// </summary>
        public static List<List<IndexValue<T>>> GroupLocationsByLine<T>(this IEnumerable<IndexValue<T>> locations, bool rtl = false)
        {
            var locationsPerLine = new List<List<IndexValue<T>>>();

            var remainingLocations = locations.ToList();
            while (remainingLocations.Any())
            {
                var location = remainingLocations[0];
                remainingLocations.Remove(location);
                var thisLines = new List<IndexValue<T>>() { location };

                // The loop runs over a copy because matched items are removed from
                // remainingLocations inside it.
                foreach (var remainingLocation in remainingLocations.ToList())
                {
                    if (location.Rectangle.MiddleY() > remainingLocation.Rectangle.Top
                        && location.Rectangle.MiddleY() < remainingLocation.Rectangle.Bottom)
                    {
                        thisLines.Add(remainingLocation);
                        remainingLocations.Remove(remainingLocation);
                    }
                }

                // Within a line, items run by ascending Left, or by descending Right when rtl is
                // set.
                locationsPerLine.Add(rtl ? thisLines.OrderByDescending(iv => iv.Rectangle.Right).ToList() : thisLines.OrderBy(iv => iv.Rectangle.Left).ToList());
            }

            // Lines are ordered by the vertical middle of their first item after sorting, which
            // puts them in increasing y regardless of input order.
            return locationsPerLine.OrderBy(line => line.First().Rectangle.MiddleY()).ToList();
        }

        /// <summary>
        /// Tuple form of the grouping above, with Item2 as the box; the seed choice, strict middle
        /// test and both orderings are identical.
        /// </summary>
        public static List<List<ValueTuple<T, RectangleF>>> GroupLocationsByLine<T>(this IEnumerable<ValueTuple<T, RectangleF>> locations, bool rtl = false)
        {
            var locationsPerLine = new List<List<ValueTuple<T, RectangleF>>>();

            var remainingLocations = locations.ToList();
            while (remainingLocations.Any())
            {
                var location = remainingLocations[0];
                remainingLocations.Remove(location);
                var thisLines = new List<ValueTuple<T, RectangleF>>() { location };

                foreach (var remainingLocation in remainingLocations.ToList())
                {
                    if (location.Item2.MiddleY() > remainingLocation.Item2.Top
                        && location.Item2.MiddleY() < remainingLocation.Item2.Bottom)
                    {
                        thisLines.Add(remainingLocation);
                        remainingLocations.Remove(remainingLocation);
                    }
                }

                locationsPerLine.Add(rtl ? thisLines.OrderByDescending(tuple => tuple.Item2.Right).ToList() : thisLines.OrderBy(tuple => tuple.Item2.Left).ToList());
            }

            return locationsPerLine.OrderBy(line => line.First().Item2.MiddleY()).ToList();
        }

        /// <summary>
        /// Buckets the locations by the rounded center Y of their boxes, or center X when rotated.
        /// Runs of bucket keys within offset of the run's first key are then merged. With offset 3,
        /// keys 100, 102, 103 and 105 give one line keyed 100 holding the first three buckets,
        /// while 105 starts a new line because 105 - 100 = 5. The window is measured from the run's
        /// first key, not from the previous key. The result keys are the first key of each run.
        /// </summary>
        public static Dictionary<int, List<IndexedLocation>> GroupIndexedLocationsByLinesWithOffset(this IndexForPage<string> indexes, int offset = 3, bool rotated = false)
        {
            // Boxes whose centers round to the same integer share a group, and the groups are
            // sorted by that integer, so the merge below only has to look forward.
            var indexedLocationsByLine = (rotated ? indexes.IndexedLocations.GroupBy(index => (int)Math.Round(index.ToRectangleF().CalculateCenterX())).OrderBy(g => g.Key).ToList() :
                indexes.IndexedLocations.GroupBy(index => (int)Math.Round(index.ToRectangleF().CalculateCenterY())).OrderBy(g => g.Key).ToList());

            var combinedLines = new Dictionary<int, List<IndexedLocation>>();

            for (int i = 0; i < indexedLocationsByLine.Count; i++)
            {
                var group = new List<IndexedLocation>();
                group.AddRange(indexedLocationsByLine.ElementAt(i));
                int j;
                for (j = i + 1; j < indexedLocationsByLine.Count && indexedLocationsByLine.ElementAt(j)?.Key - indexedLocationsByLine.ElementAt(i)?.Key <= offset; j++)
                {
                    group.AddRange(indexedLocationsByLine.ElementAt(j));
                }
                combinedLines.Add(indexedLocationsByLine.ElementAt(i).Key, group);
                // Setting i to j - 1 lets the loop increment land on j, the first group not merged
                // into this line.
                i = j - 1;
            }

            return combinedLines;
        }

        /// <summary>
        /// Probes for a vertical gap near the horizontal middle of the page. It builds 15 markers,
        /// each 4 wide and centered at pageWidth/2 plus 0, +4, -4, +8 and -8. These are made for
        /// each of three tops: 0, one eighth and one quarter of the page height. Markers are tried
        /// in that order, and the first one that no box intersects while some box lies beside it
        /// decides. centerLine then gets that marker's middle x and the method returns true.
        /// Otherwise centerLine is -1, the value the other helpers read as a single column.
        /// </summary>
        public static bool PageHasTwoColumnLayout(this IndexForPage<string> indexForPage, double pageWidth, double pageHeight, out float centerLine)
        {
            var gridH = 0.5f * (float)pageHeight;
            var gridV = 0.125f * (float)pageHeight;

            var markerHWidth = 4;
            var markerKOffset = 4;

            var markerList = new List<RectangleF>();
            for (int j = 0; j < 3; j++)
            {
                float ytop = j * gridV;
                foreach (var k in new int[] { 0, -1, 1, -2, 2 })
                {
                    float xleft = ((float)pageWidth / 2) - k * markerKOffset;
                    markerList.Add(new RectangleF(xleft - markerHWidth / 2, ytop, markerHWidth, ytop + gridH));
                }
            }

            foreach (var marker in markerList)
            {
                // One intersecting box disqualifies the marker, so the box scan stops at the first
                // hit and the side counts no longer matter.
                var detectedIndexOnMarker = false;

                int foundAtLeft = 0;
                int foundAtRight = 0;

                foreach (var location in indexForPage.IndexedLocations.Select(loc => loc.ToRectangleF()))
                {
                    if (location.IntersectsWith(marker))
                    {
                        detectedIndexOnMarker = true;
                        break;
                    }

                    // A box whose vertical span overlaps the marker's, at threshold 0.001, is
                    // counted by side. It counts as left only when its Right is before the
                    // marker's Left; every other such box counts as right.
                    if (marker.Top.CoordsOverlap(marker.Bottom, location.Top, location.Bottom, 0.001f))
                    {
                        if (location.Right < marker.Left)
                        {
                            foundAtLeft++;
                        }
                        else
                        {
                            foundAtRight++;
                        }
                    }
                }

                if (!detectedIndexOnMarker)
                {
                    // A single box on either side is enough, since text on both sides is not
                    // required. A page with no boxes finds nothing beside any marker and falls
                    // through to false.
                    if (foundAtRight != 0 || foundAtLeft != 0)
                    {
                        centerLine = marker.MiddleX();
                        return true;
                    }
                }
            }

            centerLine = -1;
            return false;
        }

        /// <summary>
        /// Narrows the line lookup to the column holding rectangleOnLine. When a centerLine is
        /// given, only values whose middle x lies on the same side as the line's middle x are kept.
        /// A value whose middle x equals centerLine is dropped on both sides. With -1 the plain
        /// lookup is returned unchanged.
        /// </summary>
        public static List<IndexValue<T>> GetIndexesOnLineTwoColumnLayout<T>(this IndexForPage<T> indexForPage, RectangleF rectangleOnLine, double centerLine)
        {
            var list = GetIndexesOnLine(indexForPage, rectangleOnLine);
            if (centerLine != -1)
            {
                if (rectangleOnLine.MiddleX() < centerLine)
                {
                    list = list.Where(v => v.Rectangle.MiddleX() < centerLine).ToList();
                }
                else
                {
                    list = list.Where(v => v.Rectangle.MiddleX() > centerLine).ToList();
                }
            }
            return list;
        }

        /// <summary>
        /// Reading-order test: an earlier page comes first. On the same page, with a centerLine and
        /// the boxes starting in different columns (Left compared with centerLine), the left column
        /// comes first. Otherwise the smaller Top comes first, and equal tops compare by first
        /// ending before second begins. Two boxes that overlap horizontally and share a Top give
        /// false both ways.
        /// </summary>
        public static bool LocationOnLineBeforeOtherLocation<T>(this IndexValue<T> first, IndexValue<T> second, float centerLine)
        {
            if (first.IndexedLocation.PageNumber < second.IndexedLocation.PageNumber)
                return true;
            if (first.IndexedLocation.PageNumber > second.IndexedLocation.PageNumber)
                return false;
            if (centerLine != -1)
            {
                var firstIsLeft = first.Rectangle.Left < centerLine;
                var secondIsLeft = second.Rectangle.Left < centerLine;
                if ((!firstIsLeft && secondIsLeft) || (firstIsLeft && !secondIsLeft))
                {
                    return firstIsLeft;
                }
            }
            if (first.Rectangle.Top < second.Rectangle.Top)
                return true;
            if (first.Rectangle.Top == second.Rectangle.Top)
                return first.Rectangle.Right < second.Rectangle.Left;

            return false;
        }

        /// <summary>
        /// Measures vertical reading distance, treating a two-column page as its two columns
        /// stacked to twice the page height. The pair is swapped first so that first is the earlier
        /// one by the test above, using first's page center line. centerLines and widthHeightByPage
        /// need an entry for every page from first to second, or the lookups throw
        /// KeyNotFoundException.
        /// </summary>
        public static double GetDistanceBetweenLines<T>(IndexValue<T> first, IndexValue<T> second, Dictionary<int, float> centerLines, Dictionary<int, (double width, double height)> widthHeightByPage)
        {
            if (!LocationOnLineBeforeOtherLocation(first, second, centerLines[first.IndexedLocation.PageNumber]))
            {
                var origFirst = first;
                first = second;
                second = origFirst;
            }

            double distance = 0;

            // Pages strictly between the two add their stacked height: with pages 2 and 5, page 3
            // single column and page 4 two columns, each 1000 high, this adds 1000 + 2000 = 3000.
            for (int i = first.IndexedLocation.PageNumber + 1; i < second.IndexedLocation.PageNumber; i++)
            {
                distance += (centerLines[i] == -1 ? 1 : 2) * widthHeightByPage[i].height;
            }

            // The part of first's page below its Bottom, plus one page height when first ends left
            // of the center line, because the right column still follows it.
            var distancePage1 = widthHeightByPage[first.IndexedLocation.PageNumber].height - first.Rectangle.Bottom;
            if (centerLines[first.IndexedLocation.PageNumber] != -1)
            {
                if (first.Rectangle.Right < centerLines[first.IndexedLocation.PageNumber])
                    distancePage1 += widthHeightByPage[first.IndexedLocation.PageNumber].height;

            }
            // This equals second's top, the part of the page above second. One more
            // page height is added when second sits in the right column.
            double distancePage2 = second.Rectangle.Top;
            if (centerLines[second.IndexedLocation.PageNumber] != -1)
            {
                if (second.Rectangle.Left > centerLines[second.IndexedLocation.PageNumber])
                    distancePage2 += widthHeightByPage[second.IndexedLocation.PageNumber].height;
            }
            // On the same page the two remainders overlap. The distance is total stacked height
            // minus both. With a single column, height 1000, first bottom 200 and second top 500,
            // it is (800 + 500) - 1000 = 300.
            if (first.IndexedLocation.PageNumber == second.IndexedLocation.PageNumber)
            {
                // Two-column example at height 1000: first in the left column with bottom 900 and
                // second in the right column with top 100 give (100 + 1000) + (100 + 1000) - 2000
                // = 200.
                var totalPagesHeights = (centerLines[first.IndexedLocation.PageNumber] == -1 ? 1 : 2) * widthHeightByPage[first.IndexedLocation.PageNumber].height;
                distance += distancePage1 + distancePage2 - totalPagesHeights;
            }
            else
            {
                // On different pages the two remainders simply add up: single-column height 1000,
                // first bottom 900 and second top 50 on the next page give 100 + 50 = 150.
                distance += distancePage1;
                distance += distancePage2;
            }

            return distance;
        }

        /// <summary>
        /// Flattens the amount index into one tuple per amount and location. A pageNumber other
        /// than -1 keeps only that page. The result is deferred LINQ, so it reflects amountIndex at
        /// enumeration time, not at call time.
        /// </summary>
        public static IEnumerable<DecimalIndexedLocationTuple> GetAllDecimalIndexedLocationTuplesForIndex(Dictionary<decimal, List<IndexedLocation>> amountIndex, int pageNumber = -1)
        {
            if (pageNumber != -1)
                return amountIndex.SelectMany(kvp => kvp.Value.Where(i => i.PageNumber == pageNumber).Select(value => new DecimalIndexedLocationTuple(kvp.Key, value)));
            return amountIndex.SelectMany(kvp => kvp.Value.Select(value => new DecimalIndexedLocationTuple(kvp.Key, value)));
        }

        /// <summary>
        /// Decides whether a snip is mostly one IBAN, one date or one amount. For each typed index
        /// it records the area of hits where OverlapsSnip(snip, 0.7, false) holds. A second IBAN or
        /// amount hit, or a third date hit, makes the snip ambiguous and returns None at once.
        /// Overlapping string hits are summed as the area of all the text. A null index is skipped.
        /// </summary>
        public static IndexType FindIndexTypeForSnip(Dictionary<string, List<IndexedLocation>> ibanIndex, Dictionary<DateTime, List<IndexedLocation>> dateIndex, Dictionary<decimal, List<IndexedLocation>> amountIndex, Dictionary<string, List<IndexedLocation>> stringIndex, Snip snip)
        {
            // A value of -1 means no hit of that type was found; any real area replaces it.
            float ibanArea = -1;
            float dateArea = -1;
            float amountArea = -1;
            float stringAreaSum = 0;
            if (ibanIndex != null)
            {
                foreach (var location in ibanIndex.Values.SelectMany(s => s).Where(location => location.OverlapsSnip(snip, 0.7, false)))
                {
                    if (ibanArea != -1)
                    {
                        return IndexType.None;
                    }
                    ibanArea = location.ToRectangleF().Area();
                }
            }
            if (dateIndex != null)
            {
                int countDateFound = 0;
                List<RectangleF> datesFound = new List<RectangleF>();
                foreach (var location in dateIndex.Values.SelectMany(s => s).Where(location => location.OverlapsSnip(snip, 0.7, false)))
                {
                    countDateFound++;
                    if (countDateFound > 2)
                    {
                        return IndexType.None;
                    }
                    datesFound.Add(location.ToRectangleF());
                }

                if (countDateFound == 1)
                {
                    dateArea = datesFound[0].Area();
                }
                else if (countDateFound == 2)
                {
                    // Two date hits count only when they describe nearly the same box: their
                    // intersection must be within 10 percent of the second's area. With a second
                    // area of 100, an intersection of 95 passes and 80 returns None.
                    var intersect1 = datesFound[0];
                    var intersect2 = datesFound[1];

                    // RectangleF is a struct, so Intersect changes only this local copy; disjoint
                    // boxes leave it as RectangleF.Empty.
                    intersect1.Intersect(intersect2);

                    var intersectArea = intersect1.Area();
                    var intersect2Area = intersect2.Area();

                    if (Math.Abs(intersectArea - intersect2Area) < 0.1 * intersect2Area)
                    {
                        dateArea = intersect2Area;
                    }
                    else
                    {
                        return IndexType.None;
                    }
                }

            }
            if (amountIndex != null)
            {
                foreach (var location in amountIndex.Values.SelectMany(s => s).Where(location => location.OverlapsSnip(snip, 0.7, false)))
                {
                    if (amountArea != -1)
                    {
                        return IndexType.None;
                    }
                    amountArea = location.ToRectangleF().Area();
                }
            }

            if (stringIndex != null)
            {
                foreach (var location in stringIndex.Values.SelectMany(s => s).Where(location => location.OverlapsSnip(snip, 0.7, false)))
                {
                    stringAreaSum += location.ToRectangleF().Area();
                }
            }

            var percentage = 0.2f;

            // A typed area wins when it is at least the string sum or within 20 percent of it,
            // checked in IBAN, date, amount order. With a sum of 100, an area of 85 passes since
            // 15 < 20, but 75 fails. With no string hits the sum is 0, so any typed hit wins.
            if (ibanArea != -1)
            {
                if (ibanArea >= stringAreaSum || Math.Abs(stringAreaSum - ibanArea) < percentage * stringAreaSum)
                {
                    return IndexType.Iban;
                }
            }

            if (dateArea != -1)
            {
                if (dateArea >= stringAreaSum || Math.Abs(stringAreaSum - dateArea) < percentage * stringAreaSum)
                {
                    return IndexType.Date;
                }
            }

            if (amountArea != -1)
            {
                if (amountArea >= stringAreaSum || Math.Abs(stringAreaSum - amountArea) < percentage * stringAreaSum)
                {
                    return IndexType.Amount;
                }
            }

            return IndexType.None;
        }

        /// <summary>
        /// Returns parallel lists in which keys[i] is the key whose location indexedLocations[i]
        /// passes snip.Contains. A key repeats once per contained location, in the dictionary's
        /// enumeration order.
        /// </summary>
        public static (List<T> Keys, List<IndexedLocation> IndexedLocations) GetKeysAndIndexedLocationsWithinSnip<T>(Snip snip, IDictionary<T, List<IndexedLocation>> index)
        {
            var indexedLocations = new List<IndexedLocation>();
            var keys = new List<T>();
            foreach (var (key, value) in index)
            {
                foreach (var location in value)
                {
                    if (snip.Contains(location))
                    {
                        indexedLocations.Add(location);
                        keys.Add(key);
                    }
                }
            }

            return (keys, indexedLocations);
        }

        /// <summary>
        /// Keeps, in input order, the words whose boxes pass CoordsOverlap against the line
        /// rectangle on both axes with threshold 0.95, whereas GetIndexesOnLine tests only the
        /// vertical axis at 0.7.
        /// </summary>
        public static List<IndexValue<T>> GroupWordsByLine<T>(List<IndexValue<T>> words, RectangleF line)
        {
            var list = new List<IndexValue<T>>();
            foreach (var word in words)
            {
                if (word.Rectangle.Top.CoordsOverlap(word.Rectangle.Bottom, line.Top, line.Bottom, 0.95f))
                {
                    if (word.Rectangle.Left.CoordsOverlap(word.Rectangle.Right, line.Left, line.Right, 0.95f))
                    {
                        list.Add(word);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the smallest X and the smallest Y over the four points, the corner of their
        /// axis-aligned bounding box. For a rotated rectangle this need not be one of the input
        /// points. A null array or a count other than 4 throws ArgumentException.
        /// </summary>
        public static (float left, float top) FindTopLeftCoordinates(PointF[] rectanglePoints)
        {
            if (rectanglePoints == null || rectanglePoints.Length != 4)
            {
                throw new ArgumentException("Input array must contain exactly 4 PointF objects.");
            }

            float minX = float.MaxValue;
            float minY = float.MaxValue;

            // Iterate through each PointF in the array to find the minimum X and Y coordinates
            foreach (PointF point in rectanglePoints)
            {
                if (point.X < minX)
                {
                    minX = point.X;
                }
                if (point.Y < minY)
                {
                    minY = point.Y;
                }
            }

            return (minX, minY);

        }

        /// <summary>
        /// Counterpart returning the largest X and Y, the opposite bounding-box corner; the tuple
        /// keeps the element names left and top while holding the maxima.
        /// </summary>
        public static (float left, float top) FindBottomRightCoordinates(PointF[] rectanglePoints)
        {
            if (rectanglePoints == null || rectanglePoints.Length != 4)
            {
                throw new ArgumentException("Input array must contain exactly 4 PointF objects.");
            }

            // The seeds lie below any finite coordinate, so the first point replaces both.
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            // Iterate through each PointF in the array to find the maximum X and Y coordinates
            foreach (PointF point in rectanglePoints)
            {
                if (point.X > maxX)
                {
                    maxX = point.X;
                }
                if (point.Y > maxY)
                {
                    maxY = point.Y;
                }
            }

            return (maxX, maxY);

        }
        #region Testing

        /// <summary>
        /// Adds a location under an amount unless the list already holds a location on the same
        /// page whose rectangle passes RectanglesOverlap with it at 0.9. A new amount starts its
        /// own list with the location, and a null location is ignored.
        /// </summary>
        public static void AddIndexToIndexes(decimal amount, IndexedLocation location, Dictionary<decimal, List<IndexedLocation>> indexes)
        {
            if (location != null)
            {
                if (!indexes.ContainsKey(amount))
                {
                    indexes.Add(amount, new List<IndexedLocation>());
                    indexes[amount].Add(location);
                    return;
                }

                var alreadyContainsSimilarLocation = indexes[amount].Any(loc =>
                    loc.ToRectangleF().RectanglesOverlap(location.ToRectangleF(), 0.9) &&
                    loc.PageNumber == location.PageNumber);

                if (!alreadyContainsSimilarLocation)
                {
                    indexes[amount].Add(location);
                }
            }
        }
        #endregion
    }
}
