using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Views.Controls;
using QualeZo.Models;

namespace ObreLix.Models.Drawing.Pages.PY
{
    /// <summary>
    /// Contract of <see cref="PyStatementPageService"/>.
    /// </summary>
    public interface IPyStatementPageService : IStatementPageService, IReviewItemChangeSubscriber
    {
        /// <summary>
        /// Takes the version on each call, unlike the parameterless page properties.
        /// </summary>
        Dictionary<int, IBaseDrawablePage> GetReferencePages(PRIBEVIOVersion version);

        IEnumerable<IndexedLocation> GetLinkedReferences(ReviewItem reviewItem);

        /// <summary>
        /// The out sequence is assigned on both the true and the false path.
        /// </summary>
        bool TryGetReviewItemsUnderCursor(StatementPoint statementPoint, out IEnumerable<ReviewItem> reviewItems);
    }
}
