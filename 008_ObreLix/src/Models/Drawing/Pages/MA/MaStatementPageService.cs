/*
 * Manages the mathematical-accuracy pages for one loaded version. Initialize builds the pages and
 * scrollbar highlights through the factory and has to run first, since every page lookup reads the
 * dictionary it sets. A numeric filter value is pushed to all pages and also used to mark small
 * deviations Immaterial as items are added. For editing an item's calculation, its context items
 * are grouped into column rectangles and selected into the page's running computation.
 * UpdateReviewItem then writes that computation back onto the item and records the changes on the
 * version.
 */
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
    public class MaStatementPageService : StatementPageService<IMaStatementPage>, IMaStatementPageService
    {
        /// <summary>
        /// Stays 0 until ApplyFilter is called; BeforeAddingNewItem and UpdateReviewItem both read
        /// it.
        /// </summary>
        private long currentFilterValue;
        protected List<ScrollbarHighlight> scrollbarHighlights;
        private readonly IMaStatementPageFactory statementPageFactory;
        private Dictionary<int, IMaStatementPage> statementPages;
        public MaStatementPageService(IMaStatementPageFactory _statementPageFactory, ITickmarkStampService _tickmarkStampService) : base(_tickmarkStampService)
        {
            this.statementPageFactory = _statementPageFactory;
        }

        /// <summary>
        /// Stores the value for later items and passes it to every current page; calling it before
        /// Initialize fails because the page dictionary is still null.
        /// </summary>
        public void ApplyFilter(long filterValue)
        {
            currentFilterValue = filterValue;
            foreach (IMaStatementPage page in statementPages.Values)
            {
                page.SetFilterValue(filterValue);
            }
        }
        /// <summary>
        /// A zero deviation, or a zero filter on a non-suggestion item, returns early and skips the
        /// base hook as well.
        /// </summary>
        protected override void BeforeAddingNewItem(ReviewItem newReviewItem)
        {
            //This is a list of special cases to assign a suggestion as immaterial, since the proposed changes
            // don't meet a business requirement to assign them as a suggestion.
            if (newReviewItem.Deviation == decimal.Zero || (currentFilterValue == 0 &&
                                                            newReviewItem.Status != ReviewStatus.Suggestion))
                return;
            // Example: filter 1000, deviation -750, status NotReviewed gives 750 <= 1000, so the
            // item becomes Immaterial with the filter message; a deviation of 1200 is left
            // unchanged.
            if (Math.Abs(newReviewItem.Deviation) <= currentFilterValue &&
                newReviewItem.Status != ReviewStatus.Suggestion
                && newReviewItem.Status != ReviewStatus.Suggestion)
            {
                newReviewItem.Status = ReviewStatus.Immaterial;
                newReviewItem.Comment = string.Format(Properties.Resources.Message_FilterData, currentFilterValue);
            }
            base.BeforeAddingNewItem(newReviewItem);
        }

        protected override Dictionary<int, IMaStatementPage> StatementPages => statementPages;
        /// <summary>
        /// Pages are built before highlights because the page count is passed as the highlight
        /// total.
        /// </summary>
        public override void Initialize(PRIBEVIOVersion pribevioVersion)
        {
            statementPages = statementPageFactory.CreateMaStatementPages(pribevioVersion);
            scrollbarHighlights = statementPageFactory.CreateScrollbarHighlights(pribevioVersion, statementPages.Count);
            this.PribevioVersion = pribevioVersion;
        }

        /// <summary>
        /// Returns null when the suggestion's page is unknown. Otherwise the new item is added to
        /// the page, then to the version, then announced through OnReviewItemAdded.
        /// </summary>
        public override ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion, ReviewStatus reviewStatus)
        {
            if (!StatementPages.TryGetValue(suggestion.PageNumber, out var statementPage)) return null;

            var reviewItem = new ReviewItem(suggestion, PribevioVersion.CurrentYearDocument, PribevioVersion.CurrentYearDocument,
                null, suggestion.Orientation)
            {
                Status = reviewStatus,
                CustomText = suggestion.CustomText,
                Text = suggestion.Text
            };

            statementPage.AddReviewItem(reviewItem);
            PribevioVersion.AddReviewItem(reviewItem);
            OnReviewItemAdded?.Invoke(reviewItem);
            return reviewItem;
        }

        public override IEnumerable<ScrollbarHighlight> GetScrollbarHighlights()
        {
            if (scrollbarHighlights == null)
                return new List<ScrollbarHighlight>();
            return scrollbarHighlights;
        }

        /// <summary>
        /// Throws NullReferenceException when the item's page is missing. It centres the item's
        /// target, then selects each grouped context rectangle and appends it to the page's running
        /// computation.
        /// </summary>
        public void AddToCalculationHighlight(ReviewItem reviewItem, bool calculationMode)
        {
            if (!StatementPages.TryGetValue(reviewItem.PageNumber, out var statementPage))
                throw new NullReferenceException(nameof(reviewItem));

            statementPage.SelectReviewItem(new StatementPoint
            {
                X = reviewItem.TargetLocation.X,
                Y = reviewItem.TargetLocation.Y,
                Width = reviewItem.TargetLocation.Width,
                Height = reviewItem.TargetLocation.Height,
                Page = reviewItem.Target.PageNumber,
            });

            // The hover point is replaced by a freshly constructed StatementPoint before the
            // selections are made.
            statementPage.HoverItems(new StatementPoint());
            foreach (var rect in GroupIndexes(reviewItem))
            {
                statementPage.SelectItems(rect, calculationMode);
                statementPage.AddSelectionToRunningComputation();
            }
        }

        /// <summary>
        /// Groups context item locations into columns by right edge and merges each column's
        /// vertically touching rectangles into one selection box.
        /// </summary>
        List<RectangleF> GroupIndexes(ReviewItem reviewItem)
        {
            var rectangles = reviewItem.ContextItems
                .Select(ri => ri.TargetLocation)
                .ToList();

            var result = new List<RectangleF>();
            // The key is the right edge rounded to the nearest 10, e.g. X=100, Width=47 gives 147
            // and the key 150. Math.Round rounds midpoints to even, so 145 gives 140. Groups are
            // ordered left to right by that key.
            var groupedRectangles = rectangles
                .GroupBy(rectangle => Math.Round((rectangle.X + rectangle.Width) / 10) * 10)
                .Select(group => new
                {
                    Key = group.Key,
                    OrderedRectangle = group.OrderBy(r => r.Y)
                })
                .OrderBy(group => group.Key)
                .ToList();
            foreach (var rectangleGroup in groupedRectangles)
            {
                var orderedRectangles = rectangleGroup.OrderedRectangle.OrderBy(r => r.Y);
                var mergedRectangle = orderedRectangles.First();
                RectangleF previousRectangle = orderedRectangles.First();
                // Each run starts a third of its height lower, e.g. Y=0, H=12 becomes 4..16. If a
                // second box at 10..22 overlaps, the union is 4..22 with H=18. The end trim of
                // half the last box's height (6) then leaves 4..16.
                mergedRectangle.Y += mergedRectangle.Height / 3f;
                foreach (var currentRectangle in orderedRectangles.Skip(1))
                {
                    if (RectangleFUtils.RectanglesOverlap(mergedRectangle, currentRectangle, 0.0))
                    {
                        mergedRectangle = RectangleF.Union(mergedRectangle, currentRectangle);
                    }
                    else
                    {
                        // The trim uses the last box added to the run being closed; the current
                        // box then starts a new run with the same downward shift.
                        mergedRectangle.Height -= previousRectangle.Height / 2f;
                        result.Add(mergedRectangle);
                        mergedRectangle = currentRectangle;
                        mergedRectangle.Y += mergedRectangle.Height / 3f;
                    }

                    previousRectangle = currentRectangle;
                }

                if (previousRectangle == default)
                {
                    previousRectangle = orderedRectangles.First();
                }
                mergedRectangle.Height -= previousRectangle.Height / 2f;
                result.Add(mergedRectangle);
            }

            return result;
        }

        /// <summary>
        /// Throws NullReferenceException for a null item and ArgumentException for an unknown page.
        /// Otherwise it returns the item's status after the context update, which may differ from
        /// before.
        /// </summary>
        public ReviewStatus UpdateReviewItem(ReviewItem reviewItem, ReviewStatus oldReviewStatus)
        {
            if (reviewItem == null)
                throw new NullReferenceException(nameof(reviewItem));

            if (!StatementPages.TryGetValue(reviewItem.PageNumber, out var statementPage))
                throw new ArgumentException(nameof(reviewItem));

            var allContextItems = statementPage.GetRunningCalculation();
            // Entries that RectanglesOverlap matches against the item's own target location at 0.9
            // are dropped from the running calculation before it is written back.
            allContextItems = allContextItems.Where(index => !RectangleFUtils.RectanglesOverlap(index.ToRectangleF(),
                                    reviewItem.TargetLocation, 0.9))
                .ToList();

            if (allContextItems != null)
                statementPage.UpdateContextItems(reviewItem, allContextItems, PribevioVersion.CurrentYearDocument,
                    currentFilterValue);

            // Only items whose context actually changed are recorded in the version's updated
            // collection.
            if (reviewItem.ContextItemChanged)
                PribevioVersion.AddMAReviewItemToUpdatedContextItemCollection(reviewItem);

            // A suggestion that was NotReviewed before this update is also added to the version's
            // suggestions.
            if (oldReviewStatus == ReviewStatus.NotReviewed && reviewItem is ReviewItemSuggestion suggestion)
                PribevioVersion.AddSuggestion(suggestion);
            // The centred box is cleared here, but the running computation is left;
            // ClearHighlightedIndexesForCalculation clears both.
            statementPage.ClearSelectedItem();

            return reviewItem.Status;
        }

        public void ClearHighlightedIndexesForCalculation(ReviewItem reviewItem)
        {
            if (!StatementPages.TryGetValue(reviewItem.PageNumber, out var statementPage))
                throw new ArgumentException("statementPage");

            statementPage.ClearRunningComputation();
            statementPage.ClearSelectedItem();
        }

        /// <summary>
        /// Returns false for an unknown page instead of throwing, and passes true to
        /// AddSelectionToRunningComputation, unlike AddToCalculationHighlight.
        /// </summary>
        public bool TrySetAsHighlighted(IndexValue<decimal> value, bool calculationMode)
        {
            if (StatementPages.TryGetValue(value.IndexedLocation.PageNumber, out var statementPage))
            {
                statementPage.SelectItems(value.IndexedLocation.ToRectangleF(), calculationMode);
                statementPage.AddSelectionToRunningComputation(true);
                return true;
            }

            return false;
        }
    }
}
