/*
 * Data holders for version comparison. They cover the result bundle, the detected changes, and
 * tuples that pair a matched word in the old document with its match in the new one. They also
 * carry the input and output of the nearest-tuple search along the LCS.
 */
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using System.Collections.Generic;
using System.Drawing;
using QualeZo.Models.Documents;
using System;
using QualeZo.Utils;
using BitMiracle.Docotic.Pdf;
using QualeZo.Models;
using IDocument = QualeZo.Models.Documents.IDocument;

namespace QualeZo.Services
{
    public struct VersionComparisonResults
    {
        public List<Change> Changes { get; set; }
        public List<LcsTuple> LongestCommonSubsequence { get; set; }
        /// <summary>
        /// Maps each changed word's location to the tuple of the last matched word before it in
        /// reading order, or to the start-of-file tuple when none precedes it.
        /// </summary>
        public Dictionary<IndexedLocation, LcsTuple> NearestLcsTuple { get; set; }
        public IDocument ComparedDocument { get; set; }
        public IDocument BaseDocument { get; set; }
    }

    #region Level I : Global Diff    

    public struct LinearSearchLcsTupleContext
    {
        public PointF Point { get; set; }
        public List<LcsTuple> Lcs { get; set; }
        public int StartIndex { get; set; }
        /// <summary>
        /// Going down, the search stops below EndIndex; going up, it stops on reaching EndIndex.
        /// </summary>
        public int EndIndex { get; set; }
        public int PageNumber { get; set; }
        public SearchDirection SearchDirection { get; set; }
        public bool SearchInOldVersion { get; set; }
    }

    public struct LinearSearchLcsTupleResults
    {
        public LcsTuple BestValue { get; set; }
        public double BestDistance { get; set; }
        public double BestDistanceX { get; set; }
        public double BestDistanceY { get; set; }
    }

    public class Change
    {
        public IndexedLocation Location { get; set; }
        public ChangeType Type { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Locations of further lines folded into this change when changes on one page near the
        /// same tuple are merged.
        /// </summary>
        public List<IndexedLocation> SubChanges { get; } = new List<IndexedLocation>();

        public Change(IndexedLocation snip, ChangeType type, string text)
        {
            Location = snip;
            Type = type;
            Text = text;
        }
    }

    #endregion

    #region Level II : Most similar comparison

    /// <summary>
    /// Tuple containing an old IndexedLocation and the new IndexedLocation
    /// </summary>
    public class LcsTuple
    {
        public IndexedLocation OldIndexedLocation { get; set; }
        public IndexedLocation NewIndexedLocation { get; set; }

        public LcsTuple(IndexedLocation baseIndexedLocation, IndexedLocation currentIndexedLocation)
        {
            this.OldIndexedLocation = baseIndexedLocation;
            this.NewIndexedLocation = currentIndexedLocation;
        }
    }
    #endregion
}
