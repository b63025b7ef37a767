using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.DataStorage;

namespace ObreLix.Models.Drawing.Pages.MA
{
    /// <summary>
    /// Contract of <see cref="MaStatementPage"/>.
    /// </summary>
    public interface IMaStatementPage : IStatementPage
    {
        /// <summary>
        /// A long, the same type as currentFilterValue in UpdateContextItems.
        /// </summary>
        void SetFilterValue(long filterValue);

        List<IndexValue<decimal>> GetRunningCalculation();

        /// <summary>
        /// Receives the current-year document and filter value explicitly rather than reading them
        /// from the page.
        /// </summary>
        void UpdateContextItems(ReviewItem reviewItem, List<IndexValue<decimal>> indexes, IPribevioDocument currentYearDocument, long currentFilterValue);

        int GetContextItemCacheCount();
    }
}
