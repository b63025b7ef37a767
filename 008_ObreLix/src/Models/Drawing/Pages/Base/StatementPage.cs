/*
 * Keeps one statement page's drawable overlays in step with review data: underlines for indexed
 * numeric values, highlights for review item suggestions, and tickmarks for review items, each
 * held in a dictionary from the shape to its data object. Add, Remove and Update calls fill these
 * maps, hit-testing methods map a page point back to data, and RenderPage turns the maps into a
 * list of shapes. SelectItems picks one of two selection modes: normal mode marks tickmarks as
 * selected, while calculation mode collects indexed values into selectedIndexes, which
 * AddSelectionToRunningComputation then merges into RunningCalculation. Dragging moves selected
 * tickmarks during interactive rendering, CommitDragging copies their boxes into the review items,
 * and RecalculateTickmarks later moves tickmark positions back from those stored boxes.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.ViewModels;
using ObreLix.Views.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObreLix.Models.Drawing.Pages.Base
{
    public class StatementPage : BaseDrawablePage, IStatementPage
    {
        /// <summary>
        /// Bucket width in page units for grouping selected values into columns by their right edge
        /// in GetCurrentSelectedIndexes.
        /// </summary>
        private const int CALCULATION_SELECTION_TOLERANCE = 10;
        protected readonly Dictionary<StatementUnderline, IndexValue<decimal>> UnderlinesToIndexedLocations;
        protected readonly Dictionary<StatementHighlight, ReviewItemSuggestion> HighlightsToReviewItemsSuggestions;
        protected Dictionary<StatementTickmark, ReviewItem> StatementTickmarksToReviewItems;
        protected RectangleF SelectionBox;
        /// <summary>
        /// Rebuilt from the dictionary keys on every access, so callers get a fresh list that
        /// reflects the current IsSelected flags.
        /// </summary>
        protected List<StatementTickmark> SelectedTickmarks => StatementTickmarksToReviewItems.Keys.Where(t => t.IsSelected).ToList();
        /// <summary>
        /// Highlights the user has added to the running calculation; it outlives each selection and
        /// is only emptied by ClearRunningComputation.
        /// </summary>
        protected Dictionary<StatementHighlight, IndexValue<decimal>> RunningCalculation = new();
        /// <summary>
        /// Values picked by the latest calculation-mode selection; SelectItems replaces it on every
        /// call and AddSelectionToRunningComputation narrows it.
        /// </summary>
        private Dictionary<StatementHighlight, IndexValue<decimal>> selectedIndexes = new();

        public StatementPage(IDrawableItemsFactory _drawableItemsFactory,
            int _pageNumber)
            : base(_drawableItemsFactory, _pageNumber)
        {
            UnderlinesToIndexedLocations = new Dictionary<StatementUnderline, IndexValue<decimal>>();
            HighlightsToReviewItemsSuggestions = new Dictionary<StatementHighlight, ReviewItemSuggestion>();
            StatementTickmarksToReviewItems = new Dictionary<StatementTickmark, ReviewItem>();
        }

        public void AddIndexedLocations(IndexValue<decimal> indexedValue)
        {
            // Assigning through the indexer means a second call with an equal underline overwrites
            // the earlier entry instead of throwing.
            var highlight = DrawableItemsFactory.CreateStatementUnderline(indexedValue);
            UnderlinesToIndexedLocations[highlight] = indexedValue;
        }

        public void AddSuggestion(ReviewItemSuggestion reviewItemSuggestion)
        {
            if (reviewItemSuggestion == null) throw new System.ArgumentNullException(nameof(reviewItemSuggestion));
            // Only suggestions that belong to this page are accepted, so every highlight in the
            // map lies on this page.
            if (reviewItemSuggestion.PageNumber != PageNumber) throw new System.ArgumentException($"{nameof(reviewItemSuggestion)} PageNumber must be equal to {nameof(PageNumber)}", nameof(reviewItemSuggestion));
            var highlight = DrawableItemsFactory.CreateSuggestionHighlight(reviewItemSuggestion);
            HighlightsToReviewItemsSuggestions[highlight] = reviewItemSuggestion;
        }

        /// <summary>
        /// Stops at the first suggestion that fails validation; the ones before it stay added.
        /// </summary>
        public void AddSuggestions(List<ReviewItemSuggestion> reviewItemSuggestions)
        {
            foreach (var suggestion in reviewItemSuggestions)
            {
                AddSuggestion(suggestion);
            }
        }
        public virtual void AddReviewItem(ReviewItem reviewItem)
        {
            // The new item is added only when no existing review item's target overlaps its
            // target, as judged by OverlapsSnip with -1; an overlapping item is dropped silently.
            if (StatementTickmarksToReviewItems.FirstOrDefault(finding => finding.Value.Target.OverlapsSnip(reviewItem.Target, -1)).Key == null)
            {
                StatementTickmark statementTickmark;
                // Comment-status items get a comment-style tickmark from the factory, all others a
                // plain one.
                if (reviewItem.Status == ReviewStatus.Comment)
                    statementTickmark = this.DrawableItemsFactory.CreateStatementTickmarkComment(reviewItem);
                else
                    statementTickmark = this.DrawableItemsFactory.CreateStatementTickmark(reviewItem);

                StatementTickmarksToReviewItems[statementTickmark] = reviewItem;
            }

        }

        public virtual void RemoveReviewItem(ReviewItem reviewItem)
        {
            if (StatementTickmarksToReviewItems == null)
            {
                return;
            }
            // The lookup matches by reference, so an equal but different ReviewItem instance is
            // not found and nothing is removed.
            var statementTickmark = GetTickmarkForReviewItem(reviewItem);
            if (statementTickmark != null)
            {
                StatementTickmarksToReviewItems.Remove(statementTickmark);
            }
        }
        public virtual void RemoveReviewItemSuggestion(ReviewItemSuggestion suggestion)
        {
            if (StatementTickmarksToReviewItems == null)
            {
                return;
            }
            // The first highlight whose suggestion is the same instance as the argument is
            // removed; equal copies do not match.
            var statementhighlight = null as StatementHighlight;
            foreach (var selectedTickmark in HighlightsToReviewItemsSuggestions)
            {
                if (ReferenceEquals(selectedTickmark.Value, suggestion))
                {
                    statementhighlight = selectedTickmark.Key;
                    break;
                }
            }

            if (statementhighlight != null)
            {
                HighlightsToReviewItemsSuggestions.Remove(statementhighlight);
            }
        }

        public void AddReviewItems(List<ReviewItem> reviewItems)
        {
            foreach (var reviewItem in reviewItems)
            {
                AddReviewItem(reviewItem);
            }
        }
        /// <summary>
        /// Looks for the suggestion whose highlight sits at this item's tickmark target position (X
        /// and Y within 0.01), or returns null when the item has no tickmark.
        /// </summary>
        public ReviewItemSuggestion GetAppliedSuggestion(ReviewItem reviewItem)
        {
            var statementTickMark = GetTickmarkForReviewItem(reviewItem);
            if (statementTickMark == null)
            {
                return null;
            }
            return GetReviewItemSuggestionByCoordinates(statementTickMark.Target.LocationBox);
        }

        /// <summary>
        /// A suggestion counts as active while no tickmark target starts at approximately the same
        /// X and Y as its highlight; width and height are not compared.
        /// </summary>
        public List<ReviewItemSuggestion> GetActiveSuggestions()
        {
            var tickmarks = StatementTickmarksToReviewItems.Keys;
            var suggestions = this.HighlightsToReviewItemsSuggestions
                .Where(hs => tickmarks.All(t => !CoordinatesApproximatelyEqual(t.Target.LocationBox, hs.Key.LocationBox)))
                .Select(hs => hs.Value).ToList();
            return suggestions;
        }

        public List<ReviewItem> GetReviewItems() => StatementTickmarksToReviewItems.Values.ToList();

        /// <summary>
        /// Comment items are left alone; other items get their tickmark recreated from the current
        /// item data, keeping the old selection state.
        /// </summary>
        public virtual void UpdateReviewItem(ReviewItem reviewItem)
        {
            if (reviewItem.Status == ReviewStatus.Comment)
            {
                return;
            }
            var statementTickmark = GetTickmarkForReviewItem(reviewItem);
            if (statementTickmark == null)
            {
                return;
            }
            // The old tickmark is removed before the new one is stored, so the item keeps exactly
            // one entry.
            StatementTickmarksToReviewItems.Remove(statementTickmark);
            var updatedStatementTickmark = this.DrawableItemsFactory.CreateStatementTickmark(reviewItem);
            updatedStatementTickmark.IsSelected = statementTickmark.IsSelected;
            StatementTickmarksToReviewItems[updatedStatementTickmark] = reviewItem;
        }

        public virtual bool HasSelectedItems()
        { return SelectedTickmarks.Count != 0; }

        public virtual List<ReviewItem> GetSelectedTickmarksToReviewItem()
        {
            var reviewItemsToReturn = new List<ReviewItem>();
            foreach (var selectedTickmark in SelectedTickmarks)
            {
                // Finds the first entry whose tickmark box equals the selected one's box, so when
                // two tickmarks share a box both lookups return the first one's item.
                var foundItem = this.StatementTickmarksToReviewItems.FirstOrDefault(tm => tm.Key.LocationBox == selectedTickmark.LocationBox);
                if (foundItem.Key != null && foundItem.Value != null)
                {
                    reviewItemsToReturn.Add(foundItem.Value);
                }
            }
            return reviewItemsToReturn;
        }

        /// <summary>
        /// Each call starts a new selection: tickmark flags and selectedIndexes are cleared first,
        /// then only one mode runs.
        /// </summary>
        public override void SelectItems(RectangleF selectionRectangle, bool calculationMode)
        {
            SelectionBox = selectionRectangle;
            ClearSelectedTickmarks();
            selectedIndexes = new Dictionary<StatementHighlight, IndexValue<decimal>>();
            if (calculationMode)
            {
                SelectIndexes();
                return;
            }
            SelectTickmarks();
        }

        public override StatementPoint SelectReviewItem(ReviewItem item)
        {
            SelectTickmarkByReviewItem(item);
            return base.SelectReviewItem(item);
        }

        public virtual bool SelectItemByCtrl(ReviewItem item)
        {
            // The && short-circuits, so nothing is toggled when the item is not on this page; the
            // result is true when any tickmark is selected afterwards.
            return this.StatementTickmarksToReviewItems.ContainsValue(item) && ToggleTickmarkUnderCursorIsSelected();
        }

        public List<string> GetCurrentSelectedIndexes()
        {
            var result = new List<string>();

            // Groups values into columns by the right edge rounded to a multiple of 10; with X=100
            // and Width=47, 147/10 = 14.7 rounds to 15, giving key 150, while 143 gives 140, and
            // 145 (14.5) rounds to even, giving 140.
            foreach (var group in selectedIndexes.Values
                                                 .GroupBy(rectangle => Math.Round((rectangle.Rectangle.X + rectangle.Rectangle.Width) / CALCULATION_SELECTION_TOLERANCE) * CALCULATION_SELECTION_TOLERANCE)
                                                 .Select(group => new { GroupKey = group.Key, Rectangles = group })
                                                 .OrderBy(group => group.GroupKey))
            {
                // Within a column values are listed top to bottom, so the result reads column by
                // column from left to right.
                foreach (var item in group.Rectangles.OrderBy(rect => rect.Rectangle.Y))
                {
                    result.Add(item.Value.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// With shouldRemoveHighlight a selected value already in the running calculation is
        /// removed; otherwise new values are added and values already present are left as they are.
        /// </summary>
        public void AddSelectionToRunningComputation(bool shouldRemoveHighlight = false)
        {
            var calculationsToSave = new Dictionary<StatementHighlight, IndexValue<decimal>>();
            foreach (var calculationHighlight in selectedIndexes)
            {
                // The non-short-circuit & evaluates both sides, but for two bools it gives the
                // same result as &&.
                if (RunningCalculation.ContainsKey(calculationHighlight.Key) & shouldRemoveHighlight)
                {
                    RunningCalculation.Remove(calculationHighlight.Key);
                }
                else if (!RunningCalculation.ContainsKey(calculationHighlight.Key))
                {
                    RunningCalculation.Add(calculationHighlight.Key, calculationHighlight.Value);
                    calculationsToSave.Add(calculationHighlight.Key, calculationHighlight.Value);
                }
            }

            // Afterwards selectedIndexes holds only the values this call added; for a selection of
            // A (already running) and B (new), it ends as just B.
            selectedIndexes = calculationsToSave;
        }

        public void ClearRunningComputation()
        {
            RunningCalculation = new Dictionary<StatementHighlight, IndexValue<decimal>>();
        }

        public virtual void ClearSelectedTickmarks()
        {
            // Only the IsSelected flags change, not the dictionary, so enumerating the keys while
            // updating is allowed.
            foreach (var selectedTickmark in StatementTickmarksToReviewItems.Keys.Where(t => t.IsSelected))
            {
                selectedTickmark.IsSelected = false;
            }
        }

        public override List<IDrawableShape> RenderPage(
            bool isReadonly = false)
        { return isReadonly ? RenderReadonlyPage() : RenderInteractivePage(); }

        /// <summary>
        /// Pending drag offsets are applied after the tickmarks are listed; the listed tickmarks
        /// are the same objects, so they carry the moved boxes.
        /// </summary>
        protected virtual List<IDrawableShape> RenderInteractivePage()
        {
            var renderedItems = new List<IDrawableShape>();
            List<StatementTickmark> tickmarksToDraw = GetTickmarksToDraw();
            renderedItems.AddRange(tickmarksToDraw);

            DragItems();
            renderedItems.AddRange(RunningCalculation.Keys.ToList());
            
            // Suggestion highlights lying at a tickmark target, or overlapping a
            // running-calculation highlight, are left out.
            renderedItems.AddRange(
                GetVisibleSuggestionsHighlights(this.StatementTickmarksToReviewItems.Keys.Select(t => t.Target.LocationBox).ToList()));
            renderedItems.AddRange(HoverableToDraw());
            if (CenterStatementPoint != null)
            {
                renderedItems.Add(CenterStatementPoint);
            }
            renderedItems.AddRange(GetSearchResultToDraw());
            return renderedItems;
        }

        /// <summary>
        /// Read-only pages show tickmarks, the center point and hovered items only, without drag,
        /// calculation, suggestion or search shapes.
        /// </summary>
        protected virtual List<IDrawableShape> RenderReadonlyPage()
        {
            var renderedItems = new List<IDrawableShape>();
            List<StatementTickmark> tickmarksToDraw = GetTickmarksToDraw();
            renderedItems.AddRange(tickmarksToDraw);
            if (CenterStatementPoint != null)
            {
                renderedItems.Add(CenterStatementPoint);
            }
            renderedItems.AddRange(HoverableToDraw());
            return renderedItems;
        }

        /// <summary>
        /// Runs the full hover scan on each call, the same one used while rendering.
        /// </summary>
        public override bool IsHoveringInteractiveItems() =>
            HoverableToDraw().Count() != 0;

        public override IEnumerable<IDrawableShape> GetLastHoveringInteractiveItems() =>
            HoverableToDraw();

        /// <summary>
        /// Counts the same set of suggestions that GetActiveSuggestions returns.
        /// </summary>
        public int GetSuggestionCount()
        {
            var tickmarks = this.StatementTickmarksToReviewItems.Keys;
            var suggestions = this.HighlightsToReviewItemsSuggestions
                .Where(hs => tickmarks.All(t => !CoordinatesApproximatelyEqual(t.Target.LocationBox, hs.Key.LocationBox)));
            return suggestions.Count();
        }

        public int GetSuggestionCount(ReviewStatus reviewStatus)
        {
            var tickmarks = this.StatementTickmarksToReviewItems.Keys;
            // The status filter runs before the tickmark check, so only suggestions with that
            // status and no tickmark at their position are counted.
            var suggestions = this.HighlightsToReviewItemsSuggestions
                .Where(kv => kv.Value.Status == reviewStatus)
                .Select(kv => kv.Key)
                .Where(s => tickmarks.All(t => !CoordinatesApproximatelyEqual(t.Target.LocationBox, s.LocationBox)));
            return suggestions.Count();
        }

        public ReviewItemSuggestion GetSuggestion(StatementPoint statementPoint)
        {
            foreach (var reviewItemSuggestion in HighlightsToReviewItemsSuggestions)
            {
                // Checked on each pass: when any tickmark target contains the point, no suggestion
                // is returned even if a highlight also contains it; with no suggestions the loop
                // never runs.
                if (StatementTickmarksToReviewItems.Keys.Any(t => t.Target.LocationBox.Contains(statementPoint.X, statementPoint.Y)))
                {
                    return null;
                }
                if (reviewItemSuggestion.Key.LocationBox.Contains(statementPoint.X, statementPoint.Y))
                {
                    return reviewItemSuggestion.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Hit-tests the tickmark mark itself (its Position box); tickmarks without a Position are
        /// skipped.
        /// </summary>
        public virtual ReviewItem GetReviewItem(StatementPoint statementPoint)
        {
            foreach (var statementTickmarkToReviewItem in this.StatementTickmarksToReviewItems)
            {
                StatementTickmark tickmark = statementTickmarkToReviewItem.Key;
                if (tickmark.Position != null)

                {
                    if (tickmark.Position.LocationBox.Contains(statementPoint.X, statementPoint.Y))
                    {
                        return statementTickmarkToReviewItem.Value;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Hit-tests the tickmark's target box instead, but still skips tickmarks that have no
        /// Position.
        /// </summary>
        public virtual ReviewItem GetReviewItemByTarget(StatementPoint statementPoint)
        {
            foreach (var statementTickmarkToReviewItem in this.StatementTickmarksToReviewItems)
            {
                StatementTickmark tickmark = statementTickmarkToReviewItem.Key;
                if (tickmark.Position != null)

                {
                    if (tickmark.Target.LocationBox.Contains(statementPoint.X, statementPoint.Y))
                    {
                        return statementTickmarkToReviewItem.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Points on other pages give null; otherwise the first underline whose target contains the
        /// point wins.
        /// </summary>
        public IndexValue<decimal> GetIndexedValue(StatementPoint statementPoint)
        {
            if (statementPoint.Page != PageNumber)
            {
                return null;
            }

            foreach (var indexesToStatementUnderline in UnderlinesToIndexedLocations)
            {
                if (indexesToStatementUnderline.Key.Target.Contains(statementPoint.X, statementPoint.Y))
                {
                    return indexesToStatementUnderline.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Pressing on an already selected tickmark keeps the whole selection so it can be dragged
        /// as a group; anywhere else the selection is reset to the tickmark under the cursor, if
        /// any.
        /// </summary>
        public override bool TrySelectDraggableItemUnderCursor()
        {
            foreach (var selectedTickmark in SelectedTickmarks)
            {
                if (selectedTickmark.Position != null && CoordinatesHovered(selectedTickmark.Position.LocationBox))
                {
                    return true;
                }
            }
            ClearSelectedTickmarks();
            return ToggleTickmarkUnderCursorIsSelected();
        }

        /// <summary>
        /// Writes each selected tickmark's current box into its review item's TickmarkLocation,
        /// which RecalculateTickmarks later reads back.
        /// </summary>
        public override void CommitDragging()
        {
            foreach (var statementTickmark in SelectedTickmarks)
            {
                ReviewItem reviewItem;
                if (StatementTickmarksToReviewItems.TryGetValue(statementTickmark, out reviewItem))
                {
                    reviewItem.TickmarkLocation = statementTickmark.LocationBox;
                }
            }
        }

        /// <summary>
        /// Returns the union of the selected marks' Position boxes; (10,10,5,5) and (30,20,5,5)
        /// give (10,10,25,15). With none positioned it returns RectangleF.Empty.
        /// </summary>
        public override RectangleF GetSelectedTickmarksBoundingBox()
        {
            var positionedTickmarks = this.SelectedTickmarks.Where(t => t.Position != null).ToList();
            if (!positionedTickmarks.Any()) { return RectangleF.Empty; }

            float minX = positionedTickmarks.Min(t => t.Position.LocationBox.X);
            float minY = positionedTickmarks.Min(t => t.Position.LocationBox.Y);
            float maxX = positionedTickmarks.Max(t => t.Position.LocationBox.X + t.Position.LocationBox.Width);
            float maxY = positionedTickmarks.Max(t => t.Position.LocationBox.Y + t.Position.LocationBox.Height);

            return new RectangleF(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Leaves at most one tickmark selected: the first whose item equals the given one.
        /// </summary>
        protected virtual void SelectTickmarkByReviewItem(ReviewItem item)
        {
            ClearSelectedTickmarks();
            var selectedTickmark = StatementTickmarksToReviewItems.FirstOrDefault(t => t.Value == item).Key;
            if (selectedTickmark != null)
            {
                selectedTickmark.IsSelected = true;
            }
        }

        /// <summary>
        /// Adds to the current selection without clearing it; SelectItems clears before calling
        /// this.
        /// </summary>
        protected virtual void SelectTickmarks()
        {
            foreach (var kvp in StatementTickmarksToReviewItems)
            {
                StatementTickmark statementTickmark = kvp.Key;
                if (statementTickmark.Position != null && this.SelectionBox.IntersectsWith(statementTickmark.Position.LocationBox))
                {
                    kvp.Key.IsSelected = true;
                }
            }
        }

        private void SelectIndexes()
        {
            // Underlines with an empty target rectangle are skipped.
            foreach (KeyValuePair<StatementUnderline, IndexValue<decimal>> underlinesToIndexedLocation in UnderlinesToIndexedLocations)
            {
                var statementLine = underlinesToIndexedLocation.Key;
                if (statementLine.Target != new RectangleF())
                {
                    // An existing running-calculation highlight over this value is reused as the
                    // key, so a later AddSelectionToRunningComputation call with removal can find
                    // it in RunningCalculation.
                    var existingUserReview = this.RunningCalculation.FirstOrDefault(el => el.Key.LocationBox.IntersectsWith(underlinesToIndexedLocation.Value.Rectangle));
                    if (SelectionBox.IntersectsWith(statementLine.Target) && existingUserReview.Key != null)
                    {
                        selectedIndexes.Add(existingUserReview.Key, existingUserReview.Value);
                        continue;
                    }

                    // A new calculation highlight is created for every non-empty underline, even
                    // when the selection box misses it; the ContainsKey check depends on how
                    // highlights compare for equality.
                    var calculationHighLight = DrawableItemsFactory.CreateCalculationHighlight(statementLine.Target, statementLine.PageNumber);
                    if (SelectionBox.IntersectsWith(statementLine.Target) && !selectedIndexes.ContainsKey(calculationHighLight))
                    {
                        selectedIndexes.Add(calculationHighLight, underlinesToIndexedLocation.Value);
                    }
                }
            }
        }

        protected virtual List<IDrawableShape> GetSelections()
        {
            var selectionRects = new List<IDrawableShape>();
            // Each selected tickmark with a Position contributes two shapes, its target and its
            // mark.
            foreach (StatementTickmark statementTickmark in this.SelectedTickmarks)
            {
                if (statementTickmark.Position != null)
                {
                    selectionRects.Add(statementTickmark.Target);
                    selectionRects.Add(statementTickmark.Position);
                }
            }
            return selectionRects;
        }

        /// <summary>
        /// Applies the pending drag delta once to every selected tickmark and clears the flag, so
        /// each drag step moves the marks only once even if several renders follow.
        /// </summary>
        protected override void DragItems()
        {
            if (!Dragging)
            {
                return;
            }

            foreach (var statementTickmark in SelectedTickmarks)
            {
                statementTickmark.Move(DraggingDeltaX, DraggingDeltaY);
            }
            Dragging = false;
        }

        protected virtual List<IDrawableShape> HoverableToDraw()
        {
            var result = new List<IDrawableShape>();

            foreach (var underline in UnderlinesToIndexedLocations.Keys)
            {
                // A hovered underline with no tickmark target equal to it ends the scan, so only
                // hovered underlines are returned and tickmark hover is ignored.
                if (CoordinatesHovered(underline.Target))
                {
                    result.Add(underline);
                    if (!StatementTickmarksToReviewItems.Any(k => k.Key.Target.LocationBox == underline.Target)) return result;
                }
            }
            
            foreach (var tickmarksToReviewItem in this.StatementTickmarksToReviewItems)
            {
                var tickmark = tickmarksToReviewItem.Key;
                if (tickmark.Position != null)
                {
                    // Hovering either the mark or its target highlights both.
                    if (CoordinatesHovered(tickmark.Position.LocationBox) || CoordinatesHovered(tickmark.Target.LocationBox))
                    {
                        result.Add(tickmark.Position);
                        result.Add(tickmark.Target);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a copy, so callers can change the list without touching the dictionary.
        /// </summary>
        protected virtual List<StatementTickmark> GetTickmarksToDraw()
        {
            var result = new List<StatementTickmark>();

            foreach (var statementTickmark in this.StatementTickmarksToReviewItems.Keys)
            {
                result.Add(statementTickmark);
            }
            return result;
        }

        /// <summary>
        /// Lazily evaluated: the filters read RunningCalculation and the tickmarks when the caller
        /// enumerates, not when the method is called.
        /// </summary>
        protected virtual IEnumerable<IDrawableShape> GetVisibleSuggestionsHighlights(List<RectangleF> excludeLocations)
        {
            foreach (var statementHighlights in this.HighlightsToReviewItemsSuggestions.Keys)
            {
                if (excludeLocations.Any(el => CoordinatesApproximatelyEqual(el, statementHighlights.LocationBox))) continue;
                if (this.RunningCalculation.Any(el => el.Key.LocationBox.IntersectsWith(statementHighlights.LocationBox))) continue;
                yield return statementHighlights;
            }
        }

        private ReviewItemSuggestion GetReviewItemSuggestionByCoordinates(RectangleF targetRectangle)
        {
            if (this.HighlightsToReviewItemsSuggestions == null)
            {
                return null;
            }

            foreach (var highlightReviewItemSuggestionPair in this.HighlightsToReviewItemsSuggestions)
            {
                if (CoordinatesApproximatelyEqual(highlightReviewItemSuggestionPair.Key.LocationBox, targetRectangle))
                {
                    return highlightReviewItemSuggestionPair.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Compares only X and Y, not width or height, using a strict less-than; X 100.005 and 100
        /// match with the default 0.01, while 100.02 and 100 do not.
        /// </summary>
        protected bool CoordinatesApproximatelyEqual(RectangleF rectangle1, RectangleF rectangle2, float tolerance = 0.01f)
        {
            return Math.Abs(rectangle1.X - rectangle2.X) < tolerance &&
                   Math.Abs(rectangle1.Y - rectangle2.Y) < tolerance;
        }

        /// <summary>
        /// Matches by reference, not by Equals, so the caller must pass the same instance that was
        /// added.
        /// </summary>
        protected StatementTickmark GetTickmarkForReviewItem(ReviewItem reviewItem)
        {
            if (StatementTickmarksToReviewItems == null)
            {
                return null;
            }
            foreach (var statementTickmarkToReviewItem in this.StatementTickmarksToReviewItems)
            {
                if (ReferenceEquals(statementTickmarkToReviewItem.Value, reviewItem))
                {
                    return statementTickmarkToReviewItem.Key;
                }
            }
            return null;
        }

        protected virtual bool ToggleTickmarkUnderCursorIsSelected()
        {
            foreach (var statementTickmarkToReviewItem in this.StatementTickmarksToReviewItems)
            {
                StatementTickmark tickmark = statementTickmarkToReviewItem.Key;
                if (tickmark.Position != null)
                {
                    // Only the first hovered tickmark is toggled; the return value reports whether
                    // any tickmark on the page is selected, not just this one.
                    if (CoordinatesHovered(tickmark.Position.LocationBox) || CoordinatesHovered(tickmark.Target.LocationBox))
                    {
                        tickmark.IsSelected = !tickmark.IsSelected;
                        break;
                    }
                }
            }

            return SelectedTickmarks.Any();
        }

        private int IndexOfSelectedTickmark(
            StatementTickmark statementTickmark)
        {
            // Returns the position, in the current selected list, of the first selected tickmark
            // whose box equals the given one's, or -1 when none matches.
            return SelectedTickmarks.IndexOf(this.SelectedTickmarks.FirstOrDefault(st => st.LocationBox == statementTickmark.LocationBox));
        }

        public override void RecalculateTickmarks()
        {
            var updatedstatementTickmarksToReviewItems = new Dictionary<StatementTickmark, ReviewItem>();
            foreach (var statementTickmarkToReviewItem in this.StatementTickmarksToReviewItems)
            {
                StatementTickmark tickmark = statementTickmarkToReviewItem.Key;
                if (tickmark.Position != null)
                {
                    // The stored location is used only when it is set and differs from the target
                    // box; otherwise the mark keeps its current position.
                    if (statementTickmarkToReviewItem.Value.TickmarkLocation != default(RectangleF)
                        && statementTickmarkToReviewItem.Value.TickmarkLocation != tickmark.Target.LocationBox)
                    {
                        tickmark.Position.LocationBox = statementTickmarkToReviewItem.Value.TickmarkLocation;
                    }
                }
                // Every tickmark is carried over, positioned or not, so the rebuilt map has the
                // same entries as before.
                updatedstatementTickmarksToReviewItems.Add(tickmark, statementTickmarkToReviewItem.Value);
            }
            // The old dictionary is cleared and then replaced, so the entries are stored again
            // under the tickmarks' current state.
            this.StatementTickmarksToReviewItems.Clear();
            this.StatementTickmarksToReviewItems = updatedstatementTickmarksToReviewItems;
        }
    }
}
