using IxdeLia.Index.Processor.Models;

namespace ObreLix.Models.Drawing.Pages.Base
{
    /// <summary>
    /// Interface for containers for indexed values.
    /// </summary>
    public interface IIndexValueContainer
    {
        /// <summary>
        /// Add all locations of indexed values to the page.
        /// </summary>
        /// <param name="indexedValue"></param>
        void AddIndexedLocations(IndexValue<decimal> indexedValue);
    }
}
