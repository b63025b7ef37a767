using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Utils;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Models.DataStorage;
using System.Collections.Generic;

namespace ObreLix.Models.Drawing.Pages.MA
{
    /// <summary>
    /// Contract of <see cref="MaStatementPageFactory"/>.
    /// </summary>
    public interface IMaStatementPageFactory
    {
        Dictionary<int, IMaStatementPage> CreateMaStatementPages(PRIBEVIOVersion pribevioVersion);

        List<ScrollbarHighlight> CreateScrollbarHighlights(PRIBEVIOVersion pribevioVersion, int totalPages);
    }
}
