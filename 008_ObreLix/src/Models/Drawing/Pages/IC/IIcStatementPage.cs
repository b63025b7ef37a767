using System.Drawing;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Views.Controls;

namespace ObreLix.Models.Drawing.Pages.IC
{
    /// <summary>
    /// Contract of <see cref="IcStatementPage"/>.
    /// </summary>
    public interface IIcStatementPage : IStatementPage, IReviewContextItemsContainer
    {
        /// <summary>
        /// Looks up by rectangle coordinates, unlike the StatementPoint lookups below.
        /// </summary>
        IndexValue<decimal> GetIndexedValue(RectangleF coordinates);

        ReviewContextItem GetContextItem(StatementPoint statementPoint);

        ReviewContextItem GetContextItemFromTarget(StatementPoint statementPoint);

        void UpdateReferenceTickmark(ReviewContextItem reviewContextItem);
    }
}
