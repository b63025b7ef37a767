using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using ObreLix.Models.Drawing.Shapes;

namespace ObreLix.Models.Drawing.Pages.IC
{
    /// <summary>
    /// Contract of <see cref="IcReferencePage"/>.
    /// </summary>
    public interface IIcReferencePage : IReferencePage
    {
        /// <summary>
        /// A dictionary, so each underline maps to exactly one indexed location.
        /// </summary>
        Dictionary<StatementUnderline, IndexedLocation> GetUnderlinesToStringIndexedLocations();

        void AddStringIndexedLocation(IndexedLocation indexedLocation);

        IndexedLocation GetIndexedLocationByTarget(ReviewSnip target);
    }
}
