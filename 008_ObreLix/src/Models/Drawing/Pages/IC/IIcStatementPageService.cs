using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Views.Controls;

namespace ObreLix.Models.Drawing.Pages.IC
{
    /// <summary>
    /// Contract of <see cref="IcStatementPageService"/>.
    /// </summary>
    public interface IIcStatementPageService : IStatementPageService, IReviewItemChangeSubscriber
    {
        int IcCount { get; }

        int LastAddedItemIndex { get; }

        Dictionary<int, IBaseDrawablePage> ReferencePages { get; }

        /// <summary>
        /// Besides the item, the out flag isFromContext is set on every call.
        /// </summary>
        ReviewItem GetReviewItem(StatementPoint statementPoint, out bool isFromContext);

        ReviewContextItem GetReviewContextItemFromTarget(StatementPoint statementPoint);

        /// <summary>
        /// Amount defaults to 0 when omitted.
        /// </summary>
        void AddReference(ReviewItem reviewItem, IndexedLocation indexedLocation, decimal amount = 0);

        void RemoveReference(ReviewItem reviewItem, IndexedLocation indexedLocation);

        /// <summary>
        /// Filters by amount. GetLinkedReferences below takes no amount.
        /// </summary>
        IEnumerable<IndexedLocation> GetUnlinkedReferences(ReviewItem reviewItem, decimal amount);

        IEnumerable<IndexedLocation> GetLinkedReferences(ReviewItem reviewItem);

        IndexValue<decimal> GetFindingIndexedLocation(ReviewItem reviewItem);
    }
}
