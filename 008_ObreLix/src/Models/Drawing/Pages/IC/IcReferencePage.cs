/*
 * Keeps, for one page of a reference document, a map from statement underlines to the indexed
 * locations they mark, and finds the indexed location that a review snip points at on that page.
 * AddStringIndexedLocation has the factory build an underline for each location and stores the
 * pair. GetIndexedLocationByTarget scans the stored locations and returns the first one the snip
 * overlaps.
 */
using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;

namespace ObreLix.Models.Drawing.Pages.IC
{
    public class IcReferencePage : ReferencePage, IIcReferencePage
    {
        private readonly Dictionary<StatementUnderline, IndexedLocation> underlinesToStringIndexedLocations;

        public IcReferencePage(IDrawableItemsFactory drawableItemsFactory, int pageNumber)
            : base(drawableItemsFactory, pageNumber)
        {
            underlinesToStringIndexedLocations = new Dictionary<StatementUnderline, IndexedLocation>();
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so any change a caller makes alters this
        /// page's own state.
        /// </summary>
        public Dictionary<StatementUnderline, IndexedLocation> GetUnderlinesToStringIndexedLocations()
        {
            return underlinesToStringIndexedLocations;
        }

        public void AddStringIndexedLocation(IndexedLocation indexedLocation)
        {
            StatementUnderline statementUnderline = DrawableItemsFactory.CreateStatementUnderlineForIndexedLocation(indexedLocation);

            // Assigning through the indexer means that if the factory returns an equal underline,
            // the later location replaces the earlier one.
            underlinesToStringIndexedLocations[statementUnderline] = indexedLocation;
        }

        public IndexedLocation GetIndexedLocationByTarget(ReviewSnip target)
        {
            // A snip on another page gives null without scanning the locations.
            if (target.PageNumber != PageNumber)
            {
                return null;
            }

            foreach (var keyValue in underlinesToStringIndexedLocations)
            {
                // The first stored location that overlaps wins, in dictionary enumeration order,
                // and null comes back when none overlaps.
                if (target.OverlapsIndexedLocation(keyValue.Value, 0.9f, true))
                {
                    return keyValue.Value;
                }
            }

            return null;
        }
    }
}
