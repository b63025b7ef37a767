/*
 * Builds the per-page drawing models for a PRIBEVIOVersion. Statement pages are made for the
 * current-year document and then filled with indexed values, suggestions, review items and
 * comments. Reference pages are made for the previous-year document. Scrollbar highlights come
 * from the prior-year consistency suggestions. A missing document gives an empty dictionary
 * instead of an exception.
 */
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Extensions;
using QualeZo.Models;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;

namespace ObreLix.Models.Drawing.Pages.PY
{
    public class PyStatementPageFactory : BaseStatementPageFactory, IPyStatementPageFactory
    {
        public PyStatementPageFactory(IDrawableItemsFactory drawableItemsFactory) : base(drawableItemsFactory)
        {
        }

        public Dictionary<int, IPyStatementPage> CreatePyStatementPages(PRIBEVIOVersion pribevioVersion)
        {
            var currentDocument = pribevioVersion.CurrentYearDocument;

            // Only the current document is checked here, so pribevioVersion itself must not be
            // null.
            if (currentDocument == null)
            {
                return new Dictionary<int, IPyStatementPage>();
            }
            int numPages = currentDocument.GetNumPages();
            // The pages must exist before the four Add steps, because each of those steps receives
            // this same dictionary keyed by page number.
            var result = CreateStatementPages(numPages);
            AddIndexedValuesFromDocument(currentDocument, result);
            AddSuggestions(pribevioVersion.PriorYearConsistencyReviewItemSuggestions, result);
            AddReviewItems(pribevioVersion.PriorYearConsistencyReviewItems, result);
            AddComments(pribevioVersion.CommentsReviewItems, result);
            return result;
        }

        public Dictionary<int, IBaseDrawablePage> CreateReferencePages(PRIBEVIOVersion pribevioVersion)
        {
            var previousDocument = pribevioVersion.PreviousYearDocument;
            if (previousDocument == null)
            {
                return new Dictionary<int, IBaseDrawablePage>();
            }
            int numPages = previousDocument.GetNumPages();
            // The cast uses `as`, so any page that does not implement IBaseDrawablePage would
            // become a null value under its page number.
            return CreateReferencePages(numPages)
                .ToDictionary(kv => kv.Key, kv => kv.Value as IBaseDrawablePage);
        }

        public List<ScrollbarHighlight> CreateScrollbarHighlights(PRIBEVIOVersion pribevioVersion, int totalPages)
        {
            var scrollbarHighlights = new List<ScrollbarHighlight>();

            if (pribevioVersion == null)
                return scrollbarHighlights;

            if (pribevioVersion.PriorYearConsistencyReviewItemSuggestions == null)
                return scrollbarHighlights;

            // This guard matters because Initialize passes statementPages.Count, which is 0 when
            // the current document is missing.
            if (totalPages == 0)
                return scrollbarHighlights;

            return base.CreateScrollbarHighlights(pribevioVersion.PriorYearConsistencyReviewItemSuggestions, totalPages);
        }

        Dictionary<int, IPyStatementPage> CreateStatementPages(int numPages)
        {
            var statementPages = new Dictionary<int, IPyStatementPage>();
            // Page numbers are 1-based: a document with 3 pages gives the keys 1, 2 and 3.
            for (int pageNumber = 1; pageNumber <= numPages; pageNumber++)
            {
                statementPages[pageNumber] = new PyStatementPage(DrawableItemsFactory, pageNumber);
            }

            return statementPages;
        }
    }
}
