/*
 * Shared painting, hover and search logic for the statement viewers, built on per-page drawables
 * held in BaseDrawablePages. Paint gathers overlay shapes from BeforePaint, asks PaintOnPage for
 * each visible page, notes whether any page hovers an interactive item to choose the cursor, and
 * publishes the collected list as DrawableShapes. Cursor moves go through RequiresRepaint, which
 * updates the page's hover state and repaints only when the hovered set changes. Searching asks
 * the searching service, copies its results into the observable list and adds highlights to the
 * matching pages before repainting.
 */
using IxdeLia.Index.Processor.Search;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using ObreLix.Services;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using ObreLix.Services.Logging;
using ObreLix.Views.Controls;
using Debugger = System.Diagnostics.Debugger;
using Microsoft.FeatureManagement;

namespace ObreLix.ViewModels.Controls.DocumentViewer
{
    public abstract class StatementViewerViewModel : BaseStatementViewerViewModel
    {
        /// <summary>
        /// Must be set before any search method runs; each of them reads it directly.
        /// </summary>
        public SearchingService SearchingService;

        private List<int> visiblePages;
        
        /// <summary>
        /// Page numbers Paint iterates over; null or empty makes Paint do nothing.
        /// </summary>
        public List<int> VisiblePages
        {
            get => visiblePages;
            set => SetProperty(ref visiblePages, value);
        }

        /// <summary>
        /// Page drawables keyed by page number; a visible page with no entry adds no hover state.
        /// </summary>
        protected Dictionary<int, IBaseDrawablePage> BaseDrawablePages { get; set; }

        public System.Windows.Forms.Cursor CalculatorCursor => System.Windows.Forms.Cursors.Cross;

        public System.Windows.Forms.Cursor DefaultCursor => System.Windows.Forms.Cursors.Arrow; 

        /// <summary>
        /// Cursor shown over interactive items: a hand, or the default cursor when read-only.
        /// </summary>
        public virtual System.Windows.Forms.Cursor HoveredCursor => IsReadOnly? System.Windows.Forms.Cursors.Default : System.Windows.Forms.Cursors.Hand;

        /// <summary>
        /// One-shot request: the next Paint that passes its early returns recalculates tickmarks on
        /// each visible page with a drawable, then clears the flag.
        /// </summary>
        public bool RecalculateTickmarks { get; set; }

        private bool automationButtonEnabled;

        public bool AutomationButtonEnabled
        {
            get => automationButtonEnabled;

            set => SetProperty(ref automationButtonEnabled, value);
        }

        public StatementViewerViewModel(IFeatureManager _featureManager, ILogger _logger) : base(_featureManager, _logger) { }

        protected override void OnCursorStatementPointChanged()
        {
            // Repainting only when RequiresRepaint reports a change keeps plain cursor motion from
            // redrawing every page.
            if (RequiresRepaint())
            {
                Paint();
            }
        }

        public override void ScrollToSearchResultLocation(SearchResult searchResult)
        {
            // Moves to the result's page and centers on the top-left corner of its location
            // rectangle.
            UpdateToScrollablePosition(searchResult.PageNumber, searchResult.LocationRectangle.X, searchResult.LocationRectangle.Y);
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(ScrollToSearchResultLocation)} action."));
        }

        protected abstract List<IDrawableShape> BeforePaint();

        protected abstract List<IDrawableShape> PaintOnPage(int pageNumber);

        public override void Paint()
        {
            try
            {
                // Without a document or visible pages, DrawableShapes keeps its previous list.
                if (DocumentByteStream == null) return;
                if (VisiblePages == null || !VisiblePages.Any())
                {
                    return;
                }

                List<IDrawableShape> shapes = new List<IDrawableShape>();
                shapes.AddRange(BeforePaint());

                bool shapeHoversInteractiveItem = false;
                foreach (int pageNumber in VisiblePages)
                {
                    bool pageExists = BaseDrawablePages.TryGetValue(pageNumber, out IBaseDrawablePage drawablePage);

                    // Tickmark recalculation runs before the page renders so the shapes reflect
                    // it.
                    if (RecalculateTickmarks && drawablePage is not null)
                    {
                        drawablePage.RecalculateTickmarks();
                    }

                    shapes.AddRange(PaintOnPage(pageNumber));

                    // Stops asking once one page reports hovering, so any hovered page sets the
                    // hover cursor.
                    if (!shapeHoversInteractiveItem && pageExists)
                        shapeHoversInteractiveItem = drawablePage.IsHoveringInteractiveItems();
                }

                // Cleared only after the loop so every visible page recalculated in the same pass.
                RecalculateTickmarks = false;
                // The hover cursor is suppressed during edit calculation.
                OnItemHoverChanges(shapeHoversInteractiveItem && CurrentEvent != EventType.ExecuteEditCalculation);
                // Assigned last, so if anything above throws, the previous shapes stay and the
                // error is logged.
                DrawableShapes = shapes;
                
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(Paint)}", ex));
            }
        }

        public override async Task StartSearching(string text)
        {
            try
            {
                // Existing highlights are cleared first; afterwards every result from the service
                // is highlighted and errors are logged, not rethrown.
                ResetSearchCommand.Execute(null);

                var searchResponse = await SearchingService.StartSearch(text);

                ResultCount = searchResponse.resultCount;

                ShowMoreSearchResults = searchResponse.showMore;

                SearchResults = new ObservableCollection<SearchResult>(SearchingService.SearchResults);

                CreateSearchHighlights(SearchingService.SearchResults);
                
                Paint();

                logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(StartSearching)} action."));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(StartSearching)}", ex));
            }
        }

        public override async Task ShowMoreSearching()
        {
            try
            {
                // Counting before loading lets only the new results get highlights, e.g. with 50
                // loaded, results from the 51st on; the observable list is still rebuilt with all
                // of them.
                int count = SearchingService.SearchResults.Count();

                (string resultCount, bool showMoreSearchResult) = await SearchingService.LoadMore();

                ResultCount = resultCount;

                ShowMoreSearchResults = showMoreSearchResult;

                List<SearchResult> recentSearchResults = SearchingService.SearchResults.Skip(count).ToList();

                SearchResults = new ObservableCollection<SearchResult>(SearchingService.SearchResults);

                CreateSearchHighlights(recentSearchResults);

                Paint();

                logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(ShowMoreSearching)} action."));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(ShowMoreSearching)}", ex));
            }
        }

        public override void ResetSearch()
        {
            // Clears highlights on each page holding a result of the current search; pages without
            // a drawable are skipped by the null-conditional call.
            foreach (SearchResult res in SearchingService.SearchResults)
            {
                BaseDrawablePages.FirstOrDefault(sp => sp.Key == res.PageNumber).Value?.ClearSearchResults();
            }
            Paint();
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(ResetSearch)} action."));
        }

        public virtual void UpdateToScrollablePosition(int pageNumber, double x, double y)
        {
            // Sets both the current page and the point to center on.
            CurrentPage = pageNumber;
            CenterStatementPoint = new StatementPoint { Page = pageNumber, X = x, Y = y };
        }

        public void SetCalculationMode(bool calculationMode)
        {
            // The crosshair marks calculation mode; leaving the mode shows the arrow until the
            // next Paint recomputes the hover cursor.
            CalculationMode = calculationMode;

            if (CalculationMode)
            {
                Cursor = CalculatorCursor;
                return;
            }

            Cursor = DefaultCursor;
        }

        protected virtual void OnItemHoverChanges(bool hoversItem)
        {
            // Priority is the hover cursor, then the crosshair in calculation mode, else the
            // arrow.
            Cursor = hoversItem ? HoveredCursor : CalculationMode ? CalculatorCursor : DefaultCursor;
        }

        /// <summary>
        /// No repaint during edit calculation or when the cursor's page has no drawable; otherwise
        /// true when hovering starts from nothing or the hovered set changes, e.g. A then A and B
        /// gives true, A then A gives false.
        /// </summary>
        protected virtual bool RequiresRepaint()
        {
            if (CurrentEvent == EventType.ExecuteEditCalculation)
                return false;

            if (!BaseDrawablePages.TryGetValue(CursorStatementPoint.Page, out IBaseDrawablePage drawablePage))
                return false;

            // Snapshot taken with ToList before HoverItems updates the page's hover state.
            List<IDrawableShape> previousShapeGroup = drawablePage.GetLastHoveringInteractiveItems().ToList();

            drawablePage.HoverItems(CursorStatementPoint);

            if (previousShapeGroup == null || !previousShapeGroup.Any())
            {
                if (drawablePage.IsHoveringInteractiveItems()) 
                    return true;
            }

            List<IDrawableShape> shapeGroup = drawablePage.GetLastHoveringInteractiveItems().ToList();

            if (!previousShapeGroup.Any() && !shapeGroup.Any())
                return false;

            // Membership is checked with Contains, so the same shapes in another order count as
            // unchanged.
            return shapeGroup.Count != previousShapeGroup.Count || !previousShapeGroup.All(shapeGroup.Contains);
        }

        /// <summary>
        /// Results on pages without a drawable are dropped.
        /// </summary>
        private void CreateSearchHighlights(List<SearchResult> searchResult)
        {
            foreach (var result in searchResult)
            {
                BaseDrawablePages.FirstOrDefault(sp => sp.Key == result.PageNumber).Value?.AddSearchResult(result);
            }
        }
    }
}
