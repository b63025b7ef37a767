using QualeZo.Models;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Views.Controls;
using System.Collections.Generic;

namespace ObreLix.Models.Drawing.Pages.PY
{
    /// <summary>
    /// Contract of <see cref="PyStatementPage"/>.
    /// </summary>
    public interface IPyStatementPage : IStatementPage
    {
        /// <summary>
        /// One point can yield several review items.
        /// </summary>
        IEnumerable<ReviewItem> GetReviewItemsFromGroupedTickmark(StatementPoint statementPoint);
    }
}
