/*
 * Builds the shape list for an MA statement page and keeps review items, suggestions and their
 * highlight colours in step with a deviation filter and with context items rebuilt from index
 * values. The interactive render gathers context-item highlights, tickmarks, running-calculation
 * shapes, suggestion highlights, hover shapes, the centre point and search results, while the
 * read-only render keeps only a subset. Context-item highlights for a hovered box are cached per
 * location box in contextItemsCache. UpdateContextItems marks edited items with ContextItemChanged
 * so the next render rebuilds their entry, and the removal methods drop entries outright. An edit
 * is applied both to the given item and to its counterpart found by matching TargetLocation: a
 * suggestion's counterpart is a tickmark review item, and the reverse.
 */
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
    public class MaStatementPage : StatementPage, IMaStatementPage
    {
        /// <summary>
        /// Keyed by the location box of either a tickmark target or a suggestion highlight, and
        /// shared by both context-highlight getters, so items at an identical box share one entry.
        /// </summary>
        private readonly Dictionary<RectangleF, List<StatementHighlight>> contextItemsCache = new Dictionary<RectangleF, List<StatementHighlight>>();
        public MaStatementPage(IDrawableItemsFactory _drawableItemsFactory, int _pageNumber) : base(_drawableItemsFactory, _pageNumber)
        {
        }

        /// <summary>
        /// Recomputes every suggestion from its absolute deviation: with a deviation of -150, a
        /// filter of 200 gives Yellow and a filter of 100 gives Red, and a deviation equal to the
        /// filter gives Yellow.
        /// </summary>
        public void SetFilterValue(long filterValue)
        {
            foreach (var statementHighlightsToReviewItemsSuggestion in HighlightsToReviewItemsSuggestions)
            {
                var statementHighlight = statementHighlightsToReviewItemsSuggestion.Key;
                var suggestion = statementHighlightsToReviewItemsSuggestion.Value;
                suggestion.Status = GetReviewStatus(suggestion.Deviation, filterValue);
                statementHighlight.Color = GetFilterColor(suggestion.Deviation, filterValue);
            }
        }

        /// <summary>
        /// Uses the same comparison as GetReviewStatus, so a colour set here matches the status the
        /// filter would assign.
        /// </summary>
        private Color GetFilterColor(decimal deviation, long filterValue)
        {
            return Math.Abs(deviation) <= filterValue ? DrawableItemsFactory.GetSuggestionColorByStatus(ReviewStatus.Yellow) : DrawableItemsFactory.GetSuggestionColorByStatus(ReviewStatus.Red);
        }

        private ReviewStatus GetReviewStatus(decimal deviation, long filterValue)
        {
            return Math.Abs(deviation) <= filterValue ? ReviewStatus.Yellow : ReviewStatus.Red;
        }

        /// <summary>
        /// The boxes of the context highlights and the tickmark targets are collected after both
        /// lists are built and handed to GetVisibleSuggestionsHighlights as toIgnore.
        /// </summary>
        protected override List<IDrawableShape> RenderInteractivePage()
        {
            var drawableShapes = new List<IDrawableShape>();
            var contextItemHighlights = GetContextItemsHighlights();
            drawableShapes.AddRange(contextItemHighlights);
            var tickmarksToDraw = GetTickmarksToDraw();
            drawableShapes.AddRange(tickmarksToDraw);
            DragItems();
            drawableShapes.AddRange(RunningCalculation.Keys.ToList());
            var toIgnore = contextItemHighlights.Select(ci => ci.LocationBox).Concat(tickmarksToDraw.Select(t => t.Target.LocationBox)).ToList();
            drawableShapes.AddRange(GetVisibleSuggestionsHighlights(toIgnore));
            drawableShapes.AddRange(HoverableToDraw());
            if(CenterStatementPoint != null)
                drawableShapes.Add(CenterStatementPoint);
            drawableShapes.AddRange(GetSearchResultToDraw());
            return drawableShapes;
        }

        /// <summary>
        /// Unlike the interactive render, this omits dragging, running-calculation shapes,
        /// suggestion highlights and search results, and takes its context items only from
        /// suggestion highlights.
        /// </summary>
        protected override List<IDrawableShape> RenderReadonlyPage()
        {
            var drawableShapes = new List<IDrawableShape>();
            var contextItemHighlights = GetTickmarkContextItemsHighlights();
            drawableShapes.AddRange(contextItemHighlights);
            var tickmarksToDraw = GetTickmarksToDraw();
            drawableShapes.AddRange(tickmarksToDraw);
            drawableShapes.AddRange(HoverableToDraw());
            if (CenterStatementPoint != null)
                drawableShapes.Add(CenterStatementPoint);
            return drawableShapes;
        }

        /// <summary>
        /// Context items of hovered tickmark review items take precedence; hovered suggestion
        /// highlights are consulted only when the first list is empty.
        /// </summary>
        protected List<StatementHighlight> GetContextItemsHighlights()
        {
            var suggestionContextItemHighlights = GetSuggestionsContextItemsHighlights();
            if (suggestionContextItemHighlights.Any())
                return suggestionContextItemHighlights;
            return GetTickmarkContextItemsHighlights();
        }

        /// <summary>
        /// For each tickmark whose target box is under the pointer, the cached list is returned at
        /// once if its review item is unchanged. Otherwise the stale entry is dropped and
        /// highlights are rebuilt from the item's context items.
        /// </summary>
        private List<StatementHighlight> GetSuggestionsContextItemsHighlights()
        {
            var statementHighlights = new List<StatementHighlight>();
            foreach (var tickmark in StatementTickmarksToReviewItems.Keys)
            {
                if (!CoordinatesHovered(tickmark.Target.LocationBox) ||
                    !StatementTickmarksToReviewItems.TryGetValue(tickmark, out var item)) continue;
                if (contextItemsCache.TryGetValue(tickmark.Target.LocationBox, out var cachedContextItems))
                {
                    if (!item.ContextItemChanged)
                    {
                        return cachedContextItems;
                    }
                    contextItemsCache.Remove(tickmark.Target.LocationBox);
                    // Clearing the flag after the rebuild lets the next render take the cached
                    // branch.
                    item.ContextItemChanged = false;
                }
                item.ContextItems.ForEach(ci => { statementHighlights.Add(DrawableItemsFactory.CreateContextItemHighlight(ci)); });
                contextItemsCache[tickmark.Target.LocationBox] = statementHighlights;
            }

            return statementHighlights;
        }

        /// <summary>
        /// Mirrors GetSuggestionsContextItemsHighlights, but walks suggestion highlights and keys
        /// the cache by the highlight's own box.
        /// </summary>
        private List<StatementHighlight> GetTickmarkContextItemsHighlights()
        {
            var statementHighlights = new List<StatementHighlight>();
            foreach (var highlight in HighlightsToReviewItemsSuggestions.Keys)
            {
                if (!CoordinatesHovered(highlight.LocationBox) ||
                    !HighlightsToReviewItemsSuggestions.TryGetValue(highlight, out var item)) continue;

                if (contextItemsCache.TryGetValue(highlight.LocationBox, out var cachedContextItems))
                {
                    if (!item.ContextItemChanged)
                    {
                        return cachedContextItems;
                    }

                    contextItemsCache.Remove(highlight.LocationBox);
                    item.ContextItemChanged = false;
                }

                item.ContextItems.ForEach(ci =>
                {
                    statementHighlights.Add(DrawableItemsFactory.CreateContextItemHighlight(ci));
                });
                contextItemsCache[highlight.LocationBox] = statementHighlights;
            }

            return statementHighlights;
        }

        /// <summary>
        /// Returns the running-calculation values as a new list, so callers adding to it do not
        /// alter the dictionary.
        /// </summary>
        public List<IndexValue<decimal>> GetRunningCalculation()
        {
            return RunningCalculation.Values.ToList();
        }

        /// <summary>
        /// The counterpart is saved with the same indexes and filter, so both sides end with
        /// identical context items and totals. The cache entry is then dropped for the suggestion
        /// highlight whose target overlaps the item's target.
        /// </summary>
        public void UpdateContextItems(ReviewItem reviewItem, List<IndexValue<decimal>> indexes, IPribevioDocument currentYearDocument, long currentFilterValue)
        {
            SaveContextItemChanges(reviewItem, indexes, currentYearDocument, currentFilterValue);

            if (reviewItem is ReviewItemSuggestion)
            {
                var ri = GetReviewItem(reviewItem as ReviewItemSuggestion);
                SaveContextItemChanges(ri, indexes, currentYearDocument, currentFilterValue);
            }
            else if (reviewItem != null)
            {
                var sg = GetReviewItem(reviewItem) as ReviewItemSuggestion;
                SaveContextItemChanges(sg, indexes, currentYearDocument, currentFilterValue);
            }

            RemoveFromCache(reviewItem);
        }

        public override void RemoveReviewItemSuggestion(ReviewItemSuggestion suggestion)
        {
            // The cache entry is removed first, while the suggestion is still in the map used to
            // locate its box.
            RemoveFromCache(suggestion);
            base.RemoveReviewItemSuggestion(suggestion);
        }

        /// <summary>
        /// The tickmark whose review item target overlaps the removed item's target has its cache
        /// entry dropped, again before the base removal takes it out of the map.
        /// </summary>
        public override void RemoveReviewItem(ReviewItem reviewItem)
        {
            var ris = StatementTickmarksToReviewItems.FirstOrDefault(ris =>
                reviewItem != null && ris.Value.Target.OverlapsSnip(reviewItem.Target, -1));
            if (ris.Value != null && contextItemsCache.ContainsKey(ris.Key.Target.LocationBox))
            {
                contextItemsCache.Remove(ris.Key.Target.LocationBox);
            }

            base.RemoveReviewItem(reviewItem);
        }

        private void RemoveFromCache(ReviewItem reviewItem)
        {
            var ris = HighlightsToReviewItemsSuggestions.FirstOrDefault(ris => reviewItem != null && ris.Value.Target.OverlapsSnip(reviewItem.Target, -1));
            if (ris.Value != null && contextItemsCache.ContainsKey(ris.Key.LocationBox))
            {
                contextItemsCache.Remove(ris.Key.LocationBox);
            }
        }

        private void SaveContextItemChanges(ReviewItem reviewItem, List<IndexValue<decimal>> indexes, IPribevioDocument currentYearDocument, long currentFilterValue)
        {
            // Returns at once when no counterpart was found, so a missing partner is skipped
            // without error.
            if (reviewItem == null)
                return;

            reviewItem.RemoveAllContextItems();
            var total = AddContextItems(reviewItem, indexes, currentYearDocument);

            // Setting the flag makes the next hovered render discard the cached highlights for
            // this item.
            reviewItem.ContextItemChanged = true;

            var status = UpdateStatus(reviewItem, total);
            // Orientation is reset to None. The redraw below runs when either the status or the
            // orientation reports a change.
            var orientation = reviewItem.TrySetOrientation(ReviewOrientation.None);

            if (status || orientation)
            {
                UpdateDrawableReviewItem(reviewItem);
            }

            SetReviewItemHighlightColor(reviewItem, currentFilterValue);
        }

        /// <summary>
        /// Each index adds its value to the total and becomes a context item. Its location is
        /// converted to a ReviewSnip typed PreviousYearConsistency, with the index angle copied,
        /// and tied to the current-year document. For example, values 40.5 and 59.5 give 100, and
        /// an empty list gives 0.
        /// </summary>
        private decimal AddContextItems(ReviewItem reviewItem, List<IndexValue<decimal>> indexes, IPribevioDocument currentYearDocument)
        {
            var total = 0m;
            
            foreach (var idx in indexes)
            {
                total += idx.Value;
                var reviewSnip = (ReviewSnip) ((IndexedLocation)idx.IndexedLocation).ConvertToSnip(typeof(ReviewSnip));

                reviewSnip.ReviewType = ReviewType.PreviousYearConsistency;
                reviewSnip.Angle = idx.IndexedLocation.Angle;
                reviewItem.AddContextItem(
                    new ReviewContextItem(reviewSnip, idx.Value, ((Snip) reviewSnip).FileName, (IDocument) currentYearDocument, (Serializable) null, (string) null), false);
            }

            return total;
        }

        /// <summary>
        /// For example, with an amount of 100 and a total of 100, a Red or Blue item turns Yellow
        /// and the method returns true. With a total of 90, a Yellow or Blue item turns Red. Any
        /// other status is left as it is and false is returned. The two tests are complementary, so
        /// at most one branch runs.
        /// </summary>
        private bool UpdateStatus(ReviewItem reviewItem, decimal total)
        {
            var value = false;
            
            if (total == reviewItem.Amount)
            {
                if(reviewItem.Status is ReviewStatus.Red or ReviewStatus.Blue)
                {
                    reviewItem.Status = ReviewStatus.Yellow;
                    value = true;
                }
            }

            if (total != reviewItem.Amount)
            {
                if (reviewItem.Status is ReviewStatus.Yellow or ReviewStatus.Blue)
                {
                    reviewItem.Status = ReviewStatus.Red;
                    value = true;
                }
            }

            return value;
        }

        /// <summary>
        /// Redraws by removing and re-adding. A suggestion goes through this class's override, so
        /// its cache entry is dropped as well.
        /// </summary>
        private void UpdateDrawableReviewItem(ReviewItem reviewItem)
        {
            var suggestion = reviewItem as ReviewItemSuggestion;

            if (suggestion != null)
            {
                RemoveReviewItemSuggestion(suggestion);
                AddSuggestion(suggestion);
            }
            else
            {
                RemoveReviewItem(reviewItem);
                AddReviewItem(reviewItem);
            }
        }

        private void SetReviewItemHighlightColor(ReviewItem reviewItem, long filterValue)
        {
            // Only suggestions with Red status are recoloured. A Red suggestion whose deviation
            // lies within the filter gets the Yellow colour while its status stays Red.
            if (reviewItem is not ReviewItemSuggestion {Status: ReviewStatus.Red} suggestion) return;

            var statementHighlight = HighlightsToReviewItemsSuggestions.FirstOrDefault(
                highlight => highlight.Value == suggestion);

            if (statementHighlight.Key == null)
                return;

            statementHighlight.Key.Color = GetFilterColor(suggestion.Deviation, filterValue);
        }

        /// <summary>
        /// A suggestion is matched to a tickmark review item, and any other item to a suggestion,
        /// by equal TargetLocation. Null is returned when nothing matches.
        /// </summary>
        private ReviewItem GetReviewItem(ReviewItem item)
        {
            if (item == null)
                return null;

            ReviewItem reviewItem = null;
            if (item is ReviewItemSuggestion)
            {
                reviewItem = StatementTickmarksToReviewItems.FirstOrDefault(ri => ri.Value.TargetLocation == item.TargetLocation).Value;
            }
            else if (item != null)
            {
                reviewItem = HighlightsToReviewItemsSuggestions.FirstOrDefault(ris => ris.Value.TargetLocation == item.TargetLocation).Value;
            }

            if (reviewItem == null)
                return null;

            return reviewItem;
        }

        /// <summary>
        /// Exposes the number of cached boxes, which lets callers see whether removals and edits
        /// have cleared entries.
        /// </summary>
        public int GetContextItemCacheCount() => contextItemsCache.Count;
    }
}
