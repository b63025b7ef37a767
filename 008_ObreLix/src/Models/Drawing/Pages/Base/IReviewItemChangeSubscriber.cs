/*
 * Holds settable callbacks, each given the affected ReviewItem, for removal, addition, update and
 * manual application of a suggestion.
 */
using QualeZo.Models;
using System;

namespace ObreLix.Models.Drawing.Pages.Base
{
    public interface IReviewItemChangeSubscriber
    {
        Action<ReviewItem> OnReviewItemRemoved { get; set; }

        Action<ReviewItem> OnReviewItemAdded { get; set; }

        Action<ReviewItem> OnReviewItemUpdated { get; set; }

        Action<ReviewItem> OnReviewItemSuggestionManuallyApplied { get; set; }
    }
}
