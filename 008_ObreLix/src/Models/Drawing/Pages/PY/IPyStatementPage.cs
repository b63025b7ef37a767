using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Utils;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Views.Controls;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObreLix.Models.Drawing.Pages.PY
{
    /// <summary>
    /// Contract of <see cref="PyStatementPage"/>.
    /// </summary>
    public interface IPyStatementPage : IStatementPage
    {
        IEnumerable<ReviewItem> GetReviewItemsFromGroupedTickmark(StatementPoint statementPoint);
    }
}
