/*
 * Combines index-value and review-context-item containers for a reference page, adding ReviewItem
 * addition and removal.
 */
using QualeZo.Models;
using ObreLix.Models.Drawing.Pages.Base;

namespace ObreLix.Models.Drawing.Pages
{
    public interface IReferencePage :
        IIndexValueContainer,
        IReviewContextItemsContainer
    {
        void RemoveReviewItem(ReviewItem reviewItem);

        void AddReviewItem(ReviewItem newReviewItem);
    }
}
