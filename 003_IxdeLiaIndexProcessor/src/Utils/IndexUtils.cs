/*
 * Regroups indexed locations by page and assembles positioned values or words into text lines.
 * Page sorting inverts a value-to-locations index into per-page buckets, and the decimal helper
 * flattens an amount index into value/location pairs. Each line builder seeds a line with the
 * first remaining item and pulls in matching items. It then orders the line by reading direction
 * and sorts the lines top to bottom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class IndexUtils
    {
        /// <summary>
        /// Largest allowed difference between two lines' smallest word angles for a merge.
        /// </summary>
        private const int MAX_MERGE_WORD_ANGLE_DIFFERENCE = 10;

        /// <summary>
        /// In each page bucket, IndexedLocations and Values are parallel lists, and Count equals
        /// their length. A page with no locations gets no entry.
        /// </summary>
        internal static Dictionary<int, IndexForPage<T>> SortIndexByPage<T>(
            this IDictionary<T, List<IndexedLocation>> index, HashSet<IndexedLocation> notInMainOrientation,
            bool filterPercentages = false)
        {
            Dictionary<int, IndexForPage<T>> indexOrderByPageNumber = new Dictionary<int, IndexForPage<T>>();
            foreach ((T key, List<IndexedLocation> valueList) in index)
            {
                foreach (IndexedLocation val in valueList)
                {
                    // Percentages are skipped only when filterPercentages is set, and no page
                    // bucket is created for them.
                    if (filterPercentages && val.IndexType == IndexType.Percentage)
                    {
                        continue;
                    }

                    if (!indexOrderByPageNumber.ContainsKey(val.PageNumber))
                    {
                        // Every bucket shares the same notInMainOrientation set instance.
                        indexOrderByPageNumber[val.PageNumber] =
                            new IndexForPage<T>
                            {
                                IndexedLocations = new List<IndexedLocation>(),
                                Values = new List<T>(),
                                Count = 0,
                                PageNumber = val.PageNumber,
                                NotInMainOrientation = notInMainOrientation
                            };
                    }

                    indexOrderByPageNumber[val.PageNumber].IndexedLocations.Add(val);
                    indexOrderByPageNumber[val.PageNumber].Values.Add(key);
                    indexOrderByPageNumber[val.PageNumber].Count++;
                }
            }

            return indexOrderByPageNumber;
        }


        internal static IEnumerable<DecimalIndexedLocationTuple> GetAllDecimalIndexedLocationTuplesForIndex(
            this Dictionary<decimal, List<IndexedLocation>> amountIndex, int pageNumber = -1)
        {
            // -1 selects all pages. The result is a deferred LINQ query, so it reflects the
            // dictionary when enumerated.
            if (pageNumber != -1)
            {
                return amountIndex.SelectMany(kvp => kvp.Value.Where(i => i.PageNumber == pageNumber)
                    .Select(value => new DecimalIndexedLocationTuple(kvp.Key, value)));
            }

            return amountIndex.SelectMany(kvp =>
                kvp.Value.Select(value => new DecimalIndexedLocationTuple(kvp.Key, value)));
        }

        internal static List<List<IndexValue<T>>> GroupLocationsByLine<T>(IEnumerable<IndexValue<T>> locations)
        {
            List<List<IndexValue<T>>> groupedLocations = new List<List<IndexValue<T>>>();
            List<IndexValue<T>> list = locations.ToList();
            while (list.Any())
            {
                // An item joins the seed's line when the seed's middle Y lies strictly between
                // that item's Top and Bottom. Items are compared only with the seed, never with
                // other members.
                IndexValue<T> lama = list[0];
                list.Remove(lama);
                List<IndexValue<T>> newList = new List<IndexValue<T>>
                {
                    lama
                };
                foreach (IndexValue<T> locationValue in list.ToList())
                {
                    if (lama.Rectangle.MiddleY() > locationValue.Rectangle.Top
                        && lama.Rectangle.MiddleY() < locationValue.Rectangle.Bottom)
                    {
                        newList.Add(locationValue);
                        list.Remove(locationValue);
                    }
                }

                // Direction is decided per line from its texts; right-to-left lines are ordered by
                // descending Right.
                if (StringUtils.IsRightToLeft(newList.Select(w => w.IndexedLocation.Text)))
                    groupedLocations.Add(newList.OrderByDescending(iv => iv.Rectangle.Right).ToList());
                else
                    groupedLocations.Add(newList.OrderBy(iv => iv.Rectangle.Left).ToList());
            }

            // Lines are ordered by the middle Y of their first item after sorting, which need not
            // be the seed.
            return groupedLocations.OrderBy(line => line.First().Rectangle.MiddleY()).ToList();
        }

        /// <summary>
        /// Every line must be non-empty, because Aggregate and Min throw on empty sequences.
        /// Direction comes from rtl, not from the text.
        /// </summary>
        public static List<List<IWord>> MergeVerticallyOverlappingLines(List<List<IWord>> lines, bool rtl = false)
        {
            List<List<IWord>> groups = new List<List<IWord>>();
            List<List<IWord>> remainingLines = lines.ToList();
            while (remainingLines.Any())
            {
                List<IWord> lama = remainingLines[0];
                remainingLines.Remove(lama);
                // The seed's bounds and angle are computed once and never widened, so only lines
                // next to the original seed can join it.
                var lamaBound = lama.Select(word => word.Rectangle).Aggregate(RectangleF.Union);
                var lamaAngle = lama.Select(word => word.Angle).Min();
                var mergeCandidates = lama.ToList();
                foreach (List<IWord> line in remainingLines.ToList())
                {
                    var candidateBounds = line.Select(word => word.Rectangle).Aggregate(RectangleF.Union);
                    var candidateAngle = line.Select(word => word.Angle).Min();
                    var horizontalHeightLimit = Math.Max(lamaBound.Height, candidateBounds.Height);
                    var leftDistance = candidateBounds.Left - lamaBound.Right;
                    var rightDistance = lamaBound.Left - candidateBounds.Right;
                    var angleDifference = Math.Abs(lamaAngle - candidateAngle);
                    var angleIsSimilar = angleDifference <= MAX_MERGE_WORD_ANGLE_DIFFERENCE;
                    var vertOverlap = NumberUtils.CoordsOverlap(lamaBound.Top, lamaBound.Bottom,
                        candidateBounds.Top, candidateBounds.Bottom, 0.99f);
                    // A line joins when the vertical overlap check passes, the angles differ by at
                    // most 10, and the gap on either side is positive but below the taller height.
                    // A seed spanning 0 to 100 with height 20 takes a line starting at 110, but
                    // not one starting at 125 or at 100.
                    if (vertOverlap
                        && angleIsSimilar
                        && ((leftDistance > 0 && leftDistance < horizontalHeightLimit)
                            || (rightDistance > 0 && rightDistance < horizontalHeightLimit)
                        ))
                    {
                        mergeCandidates.AddRange(line);
                        remainingLines.Remove(line);
                    }
                }

                if (rtl)
                    groups.Add(mergeCandidates.OrderByDescending(word => word.Rectangle.Right).ToList());
                else
                    groups.Add(mergeCandidates.OrderBy(word => word.Rectangle.Left).ToList());
            }

            return groups.OrderBy(line => line.First().Rectangle.MiddleY()).ToList();
        }
    }
}
