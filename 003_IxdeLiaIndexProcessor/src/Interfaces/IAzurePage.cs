/*
 * Read-only page with an optional angle, a page number, and words grouped into lines.
 */
using System.Collections.Generic;

namespace IxdeLia.Index.Processor.Interfaces
{
    public interface IAzurePage
    {
        float? Angle { get; }
        int PageNumber { get; }
        List<List<IWord>> Lines { get; }
    }
}
