/*
 * Defines the tickmark contract: a drawable shape and text that marks a target rectangle on a
 * page. It carries a review type, a settable status and index, and a change event. Its comparison
 * and lookup methods resolve the target through an index from decimal amounts to their indexed
 * locations.
 */
using IxdeLia.Index.Processor.Models;
using System.Collections.Generic;
using System.Drawing;

namespace QualeZo.Models
{
    public delegate void TickmarkChangedHandler(object sender, TickmarkChangedArgs args);

    public interface ITickmark : FinancialStatements.Drawing.IDrawableShape, FinancialStatements.Drawing.IDrawableText
    {
        event TickmarkChangedHandler TickmarkChanged;
        RectangleF TargetLocation { get; }
        RectangleF TickmarkLocation { get; set; }
        ReviewType Type { get; }
        ReviewStatus Status { get; set; }
        int PageNumber { get; }
        string FileName { get; }
        string CustomText { get; }
        int Index { get; set; }
        bool SameTargetAs(ITickmark other, IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex);
        bool ContainsRect(RectangleF rotatedRect, int rectPageNumber);
        IEnumerable<IndexedLocation> GetTargetIndexedLocations(IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex);
    }
}
