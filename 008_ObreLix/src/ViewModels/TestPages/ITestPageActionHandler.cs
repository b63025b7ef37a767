using System;

namespace ObreLix.ViewModels.TestPages
{
    /// <summary>
    /// Callbacks a review test page raises to the review page that hosts it.
    /// </summary>
    public interface ITestPageActionHandler
    {
        Action OnReviewItemsChanged { get; set; }

        Action OnNavigateAwayFromPage { get; set; }

        /// <summary>
        /// Page number and angle of a rotation of the primary document's page.
        /// </summary>
        Action<int, int> OnRotatePrimaryDocumentPage { get; set; }
    }
}
