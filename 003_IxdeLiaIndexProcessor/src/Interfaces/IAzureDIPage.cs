/*
 * Extends a page with the tables detected on it.
 */
using System.Collections.Generic;

namespace IxdeLia.Index.Processor.Interfaces
{
    public interface IAzureDIPage : IAzurePage
    {
        List<IAzureTable> TablesOnPage { get; }
    }
}
