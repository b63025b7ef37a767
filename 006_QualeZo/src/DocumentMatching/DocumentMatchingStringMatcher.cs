/*
 * Finds where a sequence of input strings occurs in one document and returns each occurrence as a
 * PotentialMatch. Run narrows each input's indexed locations to the document, then regroups them
 * by page with one slot per input, so input order is kept on every page. It first looks for exact
 * chains, where each input's location is the Next of the previous input's location. Only when no
 * chain exists does it fall back to linking inputs by their rectangles on the page, keeping only
 * the longest runs found. If no such run spans two or more inputs, every individual location is
 * returned as its own match.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.DocumentMatching;

public static class DocumentMatchingStringMatcher
{
    /// <summary>
    /// Hard cap on the combined distance, applied only when sizeRelativeMatching is false;
    /// otherwise only the width-based limit counts.
    /// </summary>
    private static readonly double MAX_DISTANCE_COMBINE_STRINGS = 50;

    public static List<PotentialMatch> Run(QualeZo.Models.Document doc, AutomationCollection stringLocations,
        bool sizeRelativeMatching)
    {
        // Both lists are indexed by input position. The HashSet copy gives constant-time
        // membership checks in the adjacency search and covers all pages, not just one.
        var filteredStringIndexes = new List<List<IndexedLocation>>(stringLocations.Count);
        var indexedLocationsInOrder = new List<HashSet<IndexedLocation>>(stringLocations.Count);
        FillWordBasedStringLookups(filteredStringIndexes, indexedLocationsInOrder, doc, stringLocations);
        var filteredStringIndexesByPage = SortStringIndexedByPage(filteredStringIndexes);
        var adjacencyMatches = SearchForIndexAdjacencyMatches(filteredStringIndexesByPage, indexedLocationsInOrder);
        // Exact adjacency wins outright; the geometric search runs only when it finds nothing.
        return adjacencyMatches.Count > 0
            ? adjacencyMatches
            : SearchForDistanceMatches(filteredStringIndexesByPage, sizeRelativeMatching);
    }

    /// <summary>
    /// Appends exactly one entry per input in the same order, even when an input has no location in
    /// doc (an empty list and set), so later index-based lookups stay aligned.
    /// </summary>
    private static void FillWordBasedStringLookups(List<List<IndexedLocation>> filteredStringIndexes,
        List<HashSet<IndexedLocation>> indexedLocationsInOrder, QualeZo.Models.Document doc, AutomationCollection stringLocations)
    {
        for (var i = 0; i < stringLocations.Count; i++)
        {
            var toAdd = stringLocations.IndexedLocationsForInputs[i].Where(snip => snip.Document == doc).ToList();
            filteredStringIndexes.Add(toAdd);
            indexedLocationsInOrder.Add(new HashSet<IndexedLocation>(toAdd));
        }
    }

    /// <summary>
    /// Example with two inputs: input 0 at location a on page 1 and input 1 at b on page 3 gives
    /// {1: [[a], []], 3: [[], [b]]}.
    /// </summary>
    private static Dictionary<int, List<List<IndexedLocation>>> SortStringIndexedByPage(List<List<IndexedLocation>> filteredStringIndexes)
    {
        var stringsByPage = new Dictionary<int, List<List<IndexedLocation>>>();

        for (int i = 0; i < filteredStringIndexes.Count; i++)
        {
            foreach (var location in filteredStringIndexes[i])
            {
                if (!stringsByPage.ContainsKey(location.PageNumber))
                {
                    // Each new page gets one empty slot per input, so slot i always belongs to
                    // input i even if that input never appears on the page.
                    stringsByPage[location.PageNumber] = new List<List<IndexedLocation>>(filteredStringIndexes.Count);
                    for (var j = 0; j < filteredStringIndexes.Count; j++)
                    {
                        stringsByPage[location.PageNumber].Add([]);
                    }
                }

                stringsByPage[location.PageNumber][i].Add(location);
            }
        }

        return stringsByPage;
    }

    /// <summary>
    /// Follows the Next links from each location of the first input. A start counts only if the
    /// k-th link lands in input k's location set for every later input.
    /// </summary>
    private static List<PotentialMatch> SearchForIndexAdjacencyMatches(Dictionary<int, List<List<IndexedLocation>>> filteredStringIndexesByPage,
        List<HashSet<IndexedLocation>> indexedLocationsInOrder)
    {
        var potentialMatches = new List<PotentialMatch>();
        foreach (var filteredIndexesInPage in filteredStringIndexesByPage.Values)
        {
            var numIndexes = indexedLocationsInOrder.Count;
            // Every chain must begin with the first input, so pages where it has no location
            // cannot produce a match.
            if (filteredIndexesInPage.Count <= 0 || filteredIndexesInPage[0] == null || filteredIndexesInPage[0].Count == 0)
            {
                continue;
            }

            foreach (var start in filteredIndexesInPage[0])
            {
                var locations = new List<IndexedLocation>(numIndexes);
                locations.Add(start);
                var containsAll = true;
                // With a single input this loop never runs, and every location of that input
                // becomes a match.
                for (int i = 1; i < numIndexes; i++)
                {
                    var next = locations[i - 1].Next;
                    if (next == null || !indexedLocationsInOrder[i].Contains(next))
                    {
                        containsAll = false;
                        break;
                    }
                    locations.Add(next);
                }
                if (containsAll)
                {
                    potentialMatches.Add(new PotentialMatch(locations));
                }
            }
        }

        return potentialMatches;
    }

    /// <summary>
    /// Greedily grows a run from each location, hopping to the closest acceptable location of each
    /// following input, and keeps every run of the greatest length found across all pages.
    /// </summary>
    private static List<PotentialMatch> SearchForDistanceMatches(Dictionary<int, List<List<IndexedLocation>>> filteredStringIndexesByPage,
        bool sizeRelativeMatching)
    {
        var globalCtx = new DistanceBasedComparisonGlobalContext();
        foreach (var indexes in filteredStringIndexesByPage.Values)
        {
            for (var i = 0; i < indexes.Count; i++)
            {
                // Stops once the inputs from position i on cannot make a run as long as the
                // best so far.
                if (indexes.Count - i < globalCtx.MinimumRunLength)
                {
                    break;
                }
                foreach (var currentIndex in indexes[i])
                {
                    // The initializer goes through the CurrentIndex setter, so the run's location
                    // list already holds the start location.
                    var compCtx = new DistanceBasedComparisonSentenceContext
                    {
                        CurrentIndex = currentIndex,
                        CurrentIndexIsSingleChar = currentIndex.Text?.Length == 1,
                    };
                    // A run covers only consecutive inputs: it stops at the first input that has
                    // no acceptable candidate, and later inputs are not tried.
                    for (var j = i + 1; j < indexes.Count; j++)
                    {
                        var nextIndexes = indexes[j];
                        var bestDistanceCtx = new DistanceBasedComparisonWordContext();
                        FindBestDistanceMatchForWord(bestDistanceCtx, compCtx, nextIndexes, sizeRelativeMatching);
                        if (bestDistanceCtx.BestIndex == null)
                        {
                            break;
                        }

                        compCtx.CurrentRunLength++;
                        compCtx.CurrentIndex = bestDistanceCtx.BestIndex;
                        compCtx.CurrentIndexIsSingleChar = bestDistanceCtx.BestIndex.Text?.Length == 1;
                    }

                    // Runs of one input are never kept. Runs equal to the best length so far are
                    // added next to the existing ones below.
                    if (compCtx.CurrentRunLength == 1 || compCtx.CurrentRunLength < globalCtx.MinimumRunLength)
                    {
                        continue;
                    }

                    // A strictly longer run raises the bar and discards all shorter matches
                    // collected so far.
                    if (compCtx.CurrentRunLength > globalCtx.MinimumRunLength)
                    {
                        globalCtx.MinimumRunLength = compCtx.CurrentRunLength;
                        globalCtx.MatchesForCurrentRunLength.Clear();
                    }
                    globalCtx.MatchesForCurrentRunLength.Add(new PotentialMatch(compCtx.LocationsInCurrentRun));
                }
            }
        }

        // A best length still at 1 means no run linked two inputs, so every location is returned
        // separately instead of an empty list.
        return globalCtx.MinimumRunLength == 1 ? ConvertStringIndexByPageToSingularMatches(filteredStringIndexesByPage) : globalCtx.MatchesForCurrentRunLength;
    }

    /// <summary>
    /// Leaves in wordContext the candidate nearest to the current location that passes the
    /// geometric limit and has no word placed directly between them; BestIndex stays null if none
    /// qualifies.
    /// </summary>
    private static void FindBestDistanceMatchForWord(DistanceBasedComparisonWordContext wordContext,
        DistanceBasedComparisonSentenceContext sentenceContext, List<IndexedLocation> candidates, bool sizeRelativeMatching)
    {
        foreach (var candidate in candidates)
        {
            var result = StringRectsCanBeCombined(
                sentenceContext.CurrentIndex.ToRectangleF(),
                candidate.ToRectangleF(),
                sentenceContext.CurrentIndexIsSingleChar,
                sizeRelativeMatching,
                out var distance
            );
            // The strict less-than means that on equal distances the earlier candidate is kept.
            if (!result || !(distance < wordContext.BestDistance) || !NextWordNotDirectlyBetween(sentenceContext.CurrentIndex, candidate))
            {
                continue;
            }

            wordContext.BestDistance = distance;
            wordContext.BestIndex = candidate;
        }
    }
    
    /// <summary>
    /// Rejects a pairing when the word following either location sits on the same line strictly
    /// between the two. When neither location has a Next, there is nothing to check.
    /// </summary>
    private static bool NextWordNotDirectlyBetween(IndexedLocation baseLocation, IndexedLocation matchLocation)
    {
        if (baseLocation.Next == null && matchLocation.Next == null)
        {
            return true;
        }
        var baseLocationWordBetween = baseLocation.Next != null && WordBetween(baseLocation, baseLocation.Next, matchLocation);
        var matchLocationWordBetween = matchLocation.Next != null && WordBetween(baseLocation, matchLocation.Next, matchLocation);
        return !(baseLocationWordBetween || matchLocationWordBetween);
    }
    
    /// <summary>
    /// Example: a spans Top 100 to Bottom 110 (middle 105) and the middle word is at 106. The
    /// difference of 1 is within a's height of 10, so it counts as level with a; it must also be
    /// level with b and lie strictly between a's right edge and b's left edge.
    /// </summary>
    private static bool WordBetween(IndexedLocation a, IndexedLocation potentialBetween, IndexedLocation b)
    {
        var locA = Math.Abs(FindMiddleVertical(a) - FindMiddleVertical(potentialBetween));
        var heightA = Math.Abs(a.Top - a.Bottom);
        var locB = Math.Abs(FindMiddleVertical(b) - FindMiddleVertical(potentialBetween));
        var heightB = Math.Abs(b.Top - b.Bottom);
        var horizontallyAligned = locA < heightA && locB < heightB;
        return horizontallyAligned && a.Right < potentialBetween.Left && potentialBetween.Right < b.Left;
    }   
    
    /// <summary>
    /// Taking the smaller of Top and Bottom gives the same midpoint whichever of the two holds the
    /// larger value.
    /// </summary>
    private static float FindMiddleVertical(IndexedLocation location)
    {
        var height = Math.Abs(location.Top - location.Bottom);
        return Math.Min(location.Top, location.Bottom) + height / 2;
    }   
    
    // When there are no viable distance matches, every string match is returned as a singular PotentialMatch (a "run" of a single string.
    private static List<PotentialMatch> ConvertStringIndexByPageToSingularMatches(Dictionary<int, List<List<IndexedLocation>>> filteredStringIndexesByPage)
    {
        var runList = new List<PotentialMatch>();
        foreach (var listOfIndexesPerPage in filteredStringIndexesByPage.Values)
        {
            foreach (var indexes in listOfIndexesPerPage)
            {
                foreach (var index in indexes)
                {
                    runList.Add(new PotentialMatch(index));
                }
            }
        }

        return runList;
    }
    
    /// <summary>
    /// Example: base X 100, width 40, Y 200; match X 150, Y 202. deltaX = 2 (vertical offset),
    /// deltaY = |140 - 150| = 10 (gap after the base's right edge), distance = sqrt(6² + 10²) ≈
    /// 11.66. The limit is min(60, 50) = 50, so they combine. Vertical offset is tripled, so
    /// different lines are penalised more than horizontal gaps.
    /// </summary>
    private static bool StringRectsCanBeCombined(
        RectangleF baseRect,
        RectangleF matchRect,
        bool singleChar,
        bool sizeRelativeMatching,
        out double distance)
    {
        // Calculate the deltas.
        var deltaX = Math.Abs(baseRect.Y - matchRect.Y);
        var deltaY = Math.Abs(baseRect.X + baseRect.Width - matchRect.X);

        // Calculate the distance.
        distance = Math.Sqrt(Math.Pow(deltaX * 3, 2) + Math.Pow(deltaY, 2));

        // If the string is a single character, then increase the base width.
        var baseRectWidth = singleChar ? 5 * baseRect.Width : baseRect.Width;

        // The limit is 1.5 times the (possibly enlarged) width, capped at
        // MAX_DISTANCE_COMBINE_STRINGS only when matching is not size-relative.
        return sizeRelativeMatching
            ? distance <= baseRectWidth * 1.5
            : distance <= Math.Min(baseRectWidth * 1.5, MAX_DISTANCE_COMBINE_STRINGS);
    }

    /// <summary>
    /// Shared across all pages and start locations. MinimumRunLength holds the longest run length
    /// accepted so far, and the list holds every run of exactly that length.
    /// </summary>
    private sealed class DistanceBasedComparisonGlobalContext
    {
        public int MinimumRunLength = 1;
        public List<PotentialMatch> MatchesForCurrentRunLength = [];
    }
    
    /// <summary>
    /// State for one run being grown. Each assignment to CurrentIndex also appends to
    /// LocationsInCurrentRun, so the list records the run in order.
    /// </summary>
    private sealed class DistanceBasedComparisonSentenceContext
    {
        private IndexedLocation currentIndex;
        public IndexedLocation CurrentIndex
        {
            get => currentIndex;
            set
            {
                LocationsInCurrentRun.Add(value);
                currentIndex = value;
            }
        }
        public bool CurrentIndexIsSingleChar;
        public int CurrentRunLength = 1;
        public readonly List<IndexedLocation> LocationsInCurrentRun = [];
    }
    
    /// <summary>
    /// State for choosing one input's best candidate. BestDistance starts at double.MaxValue so the
    /// first acceptable candidate is always taken.
    /// </summary>
    private sealed class DistanceBasedComparisonWordContext
    {
        public IndexedLocation BestIndex;
        public double BestDistance = double.MaxValue;
    }
}
