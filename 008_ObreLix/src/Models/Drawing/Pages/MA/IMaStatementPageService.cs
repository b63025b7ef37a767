using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using ObreLix.Models.Drawing.Pages.Base;

namespace ObreLix.Models.Drawing.Pages.MA
{
    /// <summary>
    /// Contract of <see cref="MaStatementPageService"/>.
    /// </summary>
    public interface IMaStatementPageService : IStatementPageService, IReviewItemChangeSubscriber
    {
        void ApplyFilter(long filterValue);

        void AddToCalculationHighlight(ReviewItem reviewItem, bool calculationMode);

        /// <summary>
        /// Unlike the base UpdateReviewItem, this overload takes the old status and returns a
        /// ReviewStatus.
        /// </summary>
        ReviewStatus UpdateReviewItem(ReviewItem reviewItem, ReviewStatus oldReviewStatus);

        void ClearHighlightedIndexesForCalculation(ReviewItem reviewItem);

        /// <summary>
        /// Returns bool, with calculationMode passed as in AddToCalculationHighlight.
        /// </summary>
        bool TrySetAsHighlighted(IndexValue<decimal> value, bool calculationMode);
    }
}
