/*
 * Builds the drawable models shown over statement pages. These include highlights for suggestions,
 * context items, search results, text changes, references and calculations, as well as scrollbar
 * highlights, tickmarks, grouped tickmarks, underlines and selection boxes. It also supplies the
 * colour for a suggestion status.
 */
using System.Collections.Generic;
using System.Drawing;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Search;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Services;
using ObreLix.Models.Drawing.Shapes;

namespace ObreLix.Models.Drawing
{
    public interface IDrawableItemsFactory
    {
        StatementHighlight CreateSuggestionHighlight(ReviewItemSuggestion suggestion);

        Color GetSuggestionColorByStatus(ReviewStatus status);

        /// <summary>
        /// Scrollbar highlights need the total page count as well as the page or change they mark.
        /// </summary>
        ScrollbarHighlight CreateScrollbarHighlight(int pageNumber, ReviewStatus status, int totalPages);

        ScrollbarHighlight CreateScrollbarHighlight(Change change, int totalPages);

        StatementHighlight CreateContextItemHighlight(ReviewContextItem contextItem);

        /// <summary>
        /// Overload that takes a page number and target rectangle directly instead of a
        /// ReviewContextItem.
        /// </summary>
        StatementHighlight CreateContextItemHighlight(int pageNumber, RectangleF targetCoordinates);

        StatementTickmark CreateStatementTickmark(SingleTickmark singleTickmark);

        StatementUnderline CreateStatementUnderline(IndexValue<decimal> indexedValue);

        StatementTickmark CreateStatementTickmarkComment(ReviewItem reviewItem);

        /// <summary>
        /// Receives all review items and their selected subset for a single page number.
        /// </summary>
        StatementGroupedTickmark CreateStatementGroupTickmark(List<ReviewItem> reviewItems, List<ReviewItem> selectedReviewItems, int pageNumber);

        StatementHighlight CreateSearchHighlight(SearchResult searchResult);

        StatementHighlight CreateTextHighlight(Change change);

        /// <summary>
        /// Overload for a bare IndexedLocation, which then needs its ChangeType supplied
        /// separately.
        /// </summary>
        StatementHighlight CreateTextHighlight(IndexedLocation indexedLocation, ChangeType changeType);

        /// <summary>
        /// Creates a highlight using a rectangle on a page.
        /// </summary>
        /// <param name="target">The rectangle that needs to be highlighted.</param>
        /// <param name="pageNumber">The page of the highlight.</param>
        /// <returns>The created reference highlight.</returns>
        StatementHighlight CreateReferenceHighlight(RectangleF target, int pageNumber);

        StatementHighlight CreateCalculationHighlight(RectangleF target, int pageNumber);

        /// <summary>
        /// The calculationMode flag matches the one passed to SelectItems on drawable pages.
        /// </summary>
        StatementSelectionBox CreateStatementSelectionBox(int pageNumber, RectangleF target, bool calculationMode);

        StatementUnderline CreateStatementUnderlineForIndexedLocation(IndexedLocation indexedLocation);
    }
}
