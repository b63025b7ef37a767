/*
 * Wraps one or more indexed locations as a candidate match. It keeps the bounding union of their
 * rectangles, the page and document of the first location, and the vertical center of the union,
 * and it can turn that area into a Snip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Utils;

namespace QualeZo.DocumentMatching
{
    public class PotentialMatch
    {
        private List<IndexedLocation> locations;
        private RectangleF union;
        private IDocument document;

        public float CenterY { private set; get; }

        public int LocationCount
        {
            get
            {
                return locations?.Count ?? 0;
            }
        }

        public int PageNumber { private set; get; }

        public PotentialMatch(List<IndexedLocation> locations)
        {
            Init(locations);
        }

        public PotentialMatch(IndexedLocation location)
        {
            Init(new List<IndexedLocation>() { location });
        }

        #region Public Methods

        internal IndexType GetIndexType()
        {
            if (LocationCount > 0)
            {
                return this.locations.First().IndexType;
            }

            return IndexType.None;
        }

        private void Init(List<IndexedLocation> locations)
        {
            // An empty list throws ArgumentNullException just like a null one, so every instance
            // holds at least one location.
            if (locations == null || locations.Count == 0)
            {
                throw new ArgumentNullException("locations");
            }

            this.locations = locations;
            // Document and page come from the first location only; the other locations only widen
            // the union rectangle.
            document = this.locations[0].Document as IDocument;
            PageNumber = this.locations[0].PageNumber;
            union = RectangleFUtils.Union(locations.Select(loc => loc.ToRectangleF()));
            // Vertical middle of the union: a Top of 100 and a Height of 20 give 110.
            CenterY = union.Top + (union.Height / 2);
        }

        public Snip ConvertToSnip()
        {
            if (locations == null || locations.Count == 0)
                return null;

            return Snip.FromTopLeftRectangle(typeof(Snip), document, PageNumber, union);
        }


        /// <summary>
        /// Every entry is null, and a num of zero or less returns an empty list.
        /// </summary>
        public static List<PotentialMatch> GenerateListWithLeadingNulls(int num)
        {
            List<PotentialMatch> list = new List<PotentialMatch>();
            for (int i = 0; i < num; i++)
            {
                list.Add(null);
            }
            return list;
        }
        #endregion
    }
}
