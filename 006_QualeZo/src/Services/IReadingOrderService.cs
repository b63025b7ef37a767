using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Documents;

namespace QualeZo.Services
{
    /// <summary>
    /// Puts a document's indexed text locations into reading order, either as given or after first
    /// converting Azure OCR pages into indexed locations.
    /// </summary>
    public interface IReadingOrderService
    {
        List<IndexedLocation> SortIndexedLocationsInReadingOrder(IDocument doc, IEnumerable<IndexedLocation> locations);
        List<IndexedLocation> ConvertAndSortAzurePagesInReadingOrder(IDocument doc, IEnumerable<IxdeLia.Index.Processor.Interfaces.IAzurePage> azurePages);
    }
}
