using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Models.DataStorage;
using DevExpress.Utils.Extensions;

namespace ObreLix.Models.Drawing.Pages.MA
{
    /// <summary>
    /// Contract of <see cref="MaStatementPage"/>.
    /// </summary>
    public interface IMaStatementPage : IStatementPage
    {
        void SetFilterValue(long filterValue);

        List<IndexValue<decimal>> GetRunningCalculation();

        void UpdateContextItems(ReviewItem reviewItem, List<IndexValue<decimal>> indexes, IPribevioDocument currentYearDocument, long currentFilterValue);

        int GetContextItemCacheCount();
    }
}
