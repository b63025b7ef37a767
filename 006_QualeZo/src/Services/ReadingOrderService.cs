/*
 * Turns document locations into a reading order, and turns OCR pages into word locations.
 * SortIndexedLocationsInReadingOrder chooses one of three strategies from the injected settings: a
 * plain page/top/right sort, a page sort refined by line and word comparers, or a rotation-aware
 * sort. The rotation-aware path first decides per page whether text runs along X or Y. It then
 * walks the locations in that order to bucket them into lines and finally orders each line along
 * its reading axis.
 */
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models.Documents;
using QualeZo.Models.Settings;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using IDocument = QualeZo.Models.Documents.IDocument;

namespace QualeZo.Services
{
    public class ReadingOrderService : IReadingOrderService
    {
        private readonly VersionCompareSettings versionCompareSettings;

        /// <summary>
        /// Settings are read once from IOptions.Value here, so each call on this instance uses the
        /// same flags and AllowedLineOffset.
        /// </summary>
        public ReadingOrderService(IOptions<VersionCompareSettings> _versionCompareSettings)
        {
            versionCompareSettings = _versionCompareSettings.Value;
        }

        public List<IndexedLocation> SortIndexedLocationsInReadingOrder(IDocument doc, IEnumerable<IndexedLocation> locations)
        {
            if (this.versionCompareSettings.UseNewSortingForVersionCompare)
            {
                if (this.versionCompareSettings.UseOcrAnglesInSortingForVersionCompare)
                {
                    return this.OrderByLines(doc, locations).ToList();
                }
                else
                {
                    return this.RotationBasedSort(locations);
                }
            }
            else
            {
                // Uses neither flag: sorts by page, then top edge, then right edge, all ascending,
                // with no grouping into lines.
                return locations
                   .OrderBy(b => b.PageNumber)
                   .ThenBy(b => b.ToRectangleF().Top)
                   .ThenBy(b => b.ToRectangleF().Right)
                   .ToList();
            }
        }

        private IEnumerable<IndexedLocation> OrderByLines(IDocument doc, IEnumerable<IndexedLocation> locations)
        {
            var lineComparer = new IndexLineComparer(versionCompareSettings.AllowedLineOffset, doc);
            var wordsComparer = new IndexWordComparer(doc);

            // Page number comes first, so the two comparers only decide order between locations on
            // the same page.
            return locations
                .OrderBy(x => x.PageNumber)
                .ThenBy(x => x, lineComparer)
                .ThenBy(x => x, wordsComparer);
        }

        private List<IndexedLocation> RotationBasedSort(IEnumerable<IndexedLocation> locations)
        {
            List<IndexedLocation> sortedIndexedLocations = new List<IndexedLocation>();

            // A null or empty input gives an empty list rather than an exception.
            if (locations == null || !locations.Any())
                return sortedIndexedLocations;

            Dictionary<PageLineLocation, List<IndexedLocation>> locationsPerLineMapper = new Dictionary<PageLineLocation, List<IndexedLocation>>();

            // The map is built from the same locations that are iterated below, so every
            // page-number lookup in this method finds a key.
            Dictionary<int, bool> pagesRotation = GetPagesRotation(locations.ToList());

            // The locations arrive already sorted along each page's line axis. The first location
            // seen on a line therefore fixes that line's key coordinate, and later members are
            // matched against it.
            foreach (var index in GetOrderedIndexedLocationBasedOnRotation(locations, pagesRotation))
            {
                // For a rotated page the line is identified by the centre X, otherwise by the
                // centre Y. For example, a centre Y of 100.6 rounds to 101.
                int lineCoordinate = GetCenterCoordinateForLineBasedOnRotation(index, pagesRotation[index.PageNumber]);
                var pageLineLocation = new PageLineLocation { PageNumber = index.PageNumber, LineCoordinate = lineCoordinate };

                if (!locationsPerLineMapper.ContainsKey(pageLineLocation))
                {
                    // When there is no exact key, the code looks on the same page for an existing
                    // line whose coordinate is within AllowedLineOffset of this one, as decided by
                    // InRangeOf.
                    var locationsOnLine = locationsPerLineMapper.FirstOrDefault(l => lineCoordinate.InRangeOf(l.Key.LineCoordinate, versionCompareSettings.AllowedLineOffset) && l.Key.PageNumber == index.PageNumber).Key;
                    // A found line is recognised by a non-zero coordinate and page number.
                    // Otherwise this location starts a new line keyed by its own coordinate.
                    if (locationsOnLine.LineCoordinate != 0 && locationsOnLine.PageNumber != 0)
                    {
                        locationsPerLineMapper[locationsOnLine].Add(index);
                    }
                    else
                    {
                        locationsPerLineMapper.Add(pageLineLocation, new List<IndexedLocation>() { index });
                    }
                }
                else
                {
                    locationsPerLineMapper[pageLineLocation].Add(index);
                }
            }

            foreach (var pageLocation in locationsPerLineMapper)
            {
                // Each line's members are ordered along the line before being appended, so line
                // grouping and in-line order come from different axes.
                sortedIndexedLocations.AddRange(GetSortedIndexesOnPageBasedOnRotation(pageLocation, pagesRotation[pageLocation.Key.PageNumber]));
            }

            return sortedIndexedLocations;
        }

        public List<IndexedLocation> ConvertAndSortAzurePagesInReadingOrder(IDocument doc, IEnumerable<IAzurePage> azurePages)
        {
            // Pages are processed in ascending page number. Lines and words keep the order the
            // pages supply and are not reordered geometrically here.
            IOrderedEnumerable<IAzurePage> sortedPages = azurePages.OrderBy(page => page.PageNumber);
            List<IndexedLocation> indexedLocations = new List<IndexedLocation>();
            foreach (var page in sortedPages)
            {
                foreach (var line in page.Lines)
                {
                    // Every word becomes an IndexType.String location carrying its recognised text
                    // and its rectangle on the page.
                    indexedLocations.AddRange(line.Select(word =>
                       new IndexedLocation(
                           doc,
                           page.PageNumber,
                           word.Rectangle.Left,
                           word.Rectangle.Top,
                           word.Rectangle.Width,
                           word.Rectangle.Height,
                           IndexType.String
                       )
                       {
                           Text = word.Text
                       }));
                }
            }

            return indexedLocations;
        }

        private List<IndexedLocation> GetOrderedIndexedLocationBasedOnRotation(IEnumerable<IndexedLocation> locations, Dictionary<int, bool> pagesRotation)
        {
            var listOfLocations = new List<IndexedLocation>();
            var pageGroups = locations.GroupBy(location => location.PageNumber).OrderBy(p => p.Key);
            foreach (var pageGroup in pageGroups)
            {
                // A page marked rotated is ordered by centre X, then centre Y. Other pages are
                // ordered by centre Y, then centre X, which matches the axis used to key lines.
                if (pagesRotation[pageGroup.Key])
                {
                    listOfLocations.AddRange(pageGroup.OrderBy(b => b.ToRectangleF().CalculateCenterX()).ThenBy(b => b.ToRectangleF().CalculateCenterY()));
                }
                else
                {
                    listOfLocations.AddRange(pageGroup.OrderBy(b => b.ToRectangleF().CalculateCenterY()).ThenBy(b => b.ToRectangleF().CalculateCenterX()));
                }
            }

            return listOfLocations;
        }

        private int GetCenterCoordinateForLineBasedOnRotation(IndexedLocation index, bool rotated)
        {
            return (int)Math.Round(rotated ? index.ToRectangleF().CalculateCenterX() : index.ToRectangleF().CalculateCenterY());
        }

        private List<IndexedLocation> GetSortedIndexesOnPageBasedOnRotation(KeyValuePair<PageLineLocation, List<IndexedLocation>> pageLocation, bool rotated)
        {
            // Rotated lines are ordered by centre Y, and other lines by centre X.
            return rotated ? pageLocation.Value.OrderBy(l => l.ToRectangleF().CalculateCenterY()).ToList() : pageLocation.Value.OrderBy(l => l.ToRectangleF().CalculateCenterX()).ToList();
        }

        private Dictionary<int, bool> GetPagesRotation(List<IndexedLocation> locations)
        {
            var pagesRotation = new Dictionary<int, bool>();

            var pageGroups = locations.GroupBy(l => l.PageNumber);
            foreach (var pageGroup in pageGroups)
            {
                // Each location is counted once in one of the two totals, because the two
                // predicates are exact opposites.
                var pageGroupCountWithoutVertical = pageGroup.Count(l => !IsVertical(l.Angle));
                var pageGroupCountWithVertical = pageGroup.Count(l => IsVertical(l.Angle));

                // A page is marked true only when strictly more of its locations have an angle
                // outside 0, 180 and -180. For example, 3 such locations against 2 gives true,
                // while a 2–2 tie gives false.
                if (pageGroupCountWithoutVertical > pageGroupCountWithVertical)
                {
                    pagesRotation.Add(pageGroup.Key, true);
                }
                else
                {
                    pagesRotation.Add(pageGroup.Key, false);
                }
            }

            return pagesRotation;
        }

        private bool IsVertical(int angle)
        {
            // Only the exact integer angles 0, 180 and -180 match. An angle of 179 or 360 does
            // not.
            return angle == 0 || angle == 180 || angle == -180;
        }
    }
}
