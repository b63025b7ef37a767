/*
 * Builds the mathematical-accuracy page set for a version's current-year document and the
 * scrollbar highlights for its suggestions. Pages are created for every page number first, then
 * filled in a fixed order: amount index values, mathematical-accuracy suggestions,
 * mathematical-accuracy review items, and comment review items.
 */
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
    public class MaStatementPageFactory : BaseStatementPageFactory, IMaStatementPageFactory
    {
        public MaStatementPageFactory(IDrawableItemsFactory drawableItemsFactory) : base(drawableItemsFactory)
        {
        }

        /// <summary>
        /// With no current-year document the result is an empty dictionary, so callers get zero
        /// pages rather than null.
        /// </summary>
        public Dictionary<int, IMaStatementPage> CreateMaStatementPages(PRIBEVIOVersion pribevioVersion)
        {
            var pribevioDocument = pribevioVersion.CurrentYearDocument;
            if (pribevioDocument == null)
                return new Dictionary<int, IMaStatementPage>();

            var numPages = pribevioDocument.GetNumPages();
            // Pages must exist before the Add steps, because each one indexes the dictionary by
            // page number.
            var statementPages = CreateStatementPages(numPages);
            AddIndexedValuesFromDocument(pribevioDocument, statementPages);
            AddSuggestions(pribevioVersion.MathematicalAccuracyReviewItemSuggestions, statementPages);
            AddReviewItems(pribevioVersion.MathematicalAccuracyReviewItems, statementPages);
            AddComments(pribevioVersion.CommentsReviewItems, statementPages);
            
            return statementPages;
        }

        /// <summary>
        /// Checks the version itself, which the base overload cannot do, and returns an empty list
        /// for a null version, null suggestions or zero pages.
        /// </summary>
        public List<ScrollbarHighlight> CreateScrollbarHighlights(PRIBEVIOVersion pribevioVersion, int totalPages)
        {
            var reservedSpaceHighlights = new List<ScrollbarHighlight>();
            if (pribevioVersion == null)
            {
                return reservedSpaceHighlights;
            }
            if(pribevioVersion.MathematicalAccuracyReviewItemSuggestions == null)
            {
                return reservedSpaceHighlights;
            }
            if(totalPages == 0)
            {
                return reservedSpaceHighlights;
            }
            return base.CreateScrollbarHighlights(pribevioVersion.MathematicalAccuracyReviewItemSuggestions, totalPages);
        }

        private Dictionary<int, IMaStatementPage> CreateStatementPages(int numPages)
        {
            var pages = new Dictionary<int, IMaStatementPage>();
            // Same 1..numPages numbering as the base CreateReferencePages, but with
            // mathematical-accuracy pages.
            for (var i = 1; i <= numPages; i++) pages[i] = new MaStatementPage(DrawableItemsFactory, i);

            return pages;
        }
    }
}
