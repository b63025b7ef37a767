using System.Collections.Generic;
using System.Drawing;
using ObreLix.Models;
using ObreLix.Models.Drawing.Pages;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Services.StatementPageProviders;
using ObreLix.Views.Controls;
using QualeZo.Models;
using QualeZo.Services;

namespace ObreLix.Services
{
    /// <summary>
    /// Contract of <see cref="VcStatementPageProvider"/>.
    /// </summary>
    public interface IVcStatementPageProvider : IVcReviewItemChangeSubscriber
    {
        void AddReviewItem(ReviewItem reviewItem);

        /// <summary>
        /// The single-item remove and update default suppressEvent to true. Pass false explicitly
        /// to change that.
        /// </summary>
        void RemoveReviewItem(ReviewItem reviewItem, bool suppressEvent = true);

        void RemoveReviewItems(List<ReviewItem> reviewItems);

        void UpdateReviewItem(ReviewItem reviewItem, bool suppressEvent = true);

        void UpdateReviewItems(List<ReviewItem> updatedReviewItems);

        /// <summary>
        /// The current and previous versions are set together in one call.
        /// </summary>
        void SetVersion(PRIBEVIOVersion current, PRIBEVIOVersion previous);

        /// <summary>
        /// Changes go to the current pages and the reference pages through separate calls.
        /// </summary>
        void AddChangesToCurrentPages(List<Change> changes);

        void AddChangesToReferencePages(List<Change> changes);

        List<ScrollbarHighlight> GetCurrentVersionScrollbar();

        List<ScrollbarHighlight> GetPreviousVersionScrollbar();

        Dictionary<int, IBaseDrawablePage> GetCurrentVersionPages();

        Dictionary<int, IBaseDrawablePage> GetReferenceVersionPages();

        ReviewItem GetReviewItem(StatementPoint statementPoint);

        ReviewItem GetReviewItemFromTarget(StatementPoint statementPoint);

        bool TryGetSelectedReviewItems(int pageNumber, out IEnumerable<ReviewItem> reviewItems);

        bool TrySetSelectedReviewItems(int pageNumber, ReviewItem item, out IEnumerable<ReviewItem> reviewItems);

        void ClearCtrlSelectedItem(int pageNumber);

        void RemoveNonTransferredItem(ReviewItem reviewItem);

        /// <summary>
        /// Unlike IStatementPageService.AddComment, this takes no review type.
        /// </summary>
        ReviewItem AddComment(string comment, int pageNumber, PointF position);
    }
}
