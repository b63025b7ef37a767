/*
 * Holds grouped tickmarks built from review items, rebuilt for all items or for one page's items,
 * and exposes a TickmarksChanged event to subscribers.
 */
using System.Collections.Generic;

namespace QualeZo.Models.FinancialStatements.ReviewItems
{
    public interface IGroupedTickmarkStorage
    {
        event GroupTickmarksChangedHandler TickmarksChanged;

        IEnumerable<GroupedTickmark> GroupedTickmarks { get; }

        void RecalculateAllGroups(IEnumerable<ReviewItem> reviewItems);

        void RecalculatePage(int pageNumber, IEnumerable<ReviewItem> reviewItemsForPage);
    }
}
