using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Search;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Utils;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Properties;
using ObreLix.Views.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObreLix.Models.Drawing.Pages.MA
{
    /// <summary>
    /// Contract of <see cref="MaStatementPageService"/>.
    /// </summary>
    public interface IMaStatementPageService : IStatementPageService, IReviewItemChangeSubscriber
    {
        void ApplyFilter(long filterValue);

        void AddToCalculationHighlight(ReviewItem reviewItem, bool calculationMode);

        ReviewStatus UpdateReviewItem(ReviewItem reviewItem, ReviewStatus oldReviewStatus);

        void ClearHighlightedIndexesForCalculation(ReviewItem reviewItem);

        bool TrySetAsHighlighted(IndexValue<decimal> value, bool calculationMode);
    }
}
