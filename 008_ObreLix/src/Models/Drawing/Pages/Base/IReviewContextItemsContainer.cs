using System.Collections.Generic;
using QualeZo.Models;

namespace ObreLix.Models.Drawing.Pages.Base
{
    /// <summary>
    /// Interface for containers for review context items.
    /// </summary>
    public interface IReviewContextItemsContainer
    {
         /// <summary>
        /// Accessor method for all tiemark reference items on this page.
        /// </summary>
        /// <returns>Return an array of all <see cref="ReviewContextItem"/> that was placed on that page.</returns>
        List<ReviewContextItem> GetReferenceTickmarks();

        /// <summary>
        /// Adds a new reference tickmark to this page.
        /// </summary>
        /// <param name="reviewContextItem"></param>
        void AddReferenceTickmark(ReviewContextItem reviewContextItem);

        /// <summary>
        /// Remove a reference item from that page.
        /// </summary>
        /// <param name="reviewContextItem"></param>
        void RemoveReferenceTickmark(ReviewContextItem reviewContextItem);
    }
}
