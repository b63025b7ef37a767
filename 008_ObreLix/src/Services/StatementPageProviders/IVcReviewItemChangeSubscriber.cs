using System;
using QualeZo.Models;

namespace ObreLix.Services.StatementPageProviders
{
    /// <summary>
    /// Review item changes on the version comparison pages that the review page listens to.
    /// </summary>
    public interface IVcReviewItemChangeSubscriber
    {
        Action<ReviewItem> OnVcCommentAdded { get; set; }

        Action<ReviewItem> OnReviewItemRemoved { get; set; }

        Action<ReviewItem> OnReviewItemUpdated { get; set; }
    }
}
