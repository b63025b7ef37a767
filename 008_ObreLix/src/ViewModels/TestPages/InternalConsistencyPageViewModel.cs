/*
 * Pairs the primary statement viewer with a second, always read-only viewer of the same document
 * that shows where review items point. Hovering an item in the primary viewer scrolls the
 * reference viewer to the item's first linked reference, or to its finding location. Flyouts for
 * tickmarked items list linked and candidate references, which the user can link, unlink or pick
 * by hand in the reference viewer. Manual picking is a flag that the flyout turns on, and that a
 * primary-viewer click, the cancel command or a successful pick turns off. After the base class
 * changes review items, the reference viewer is refreshed so its drawing matches.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Models.DataStorage;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Pages;
using ObreLix.Models.Drawing.Pages.IC;
using ObreLix.Services;
using ObreLix.Services.Logging;
using ObreLix.ViewModels.Controls;
using ObreLix.ViewModels.Controls.DocumentViewer;
using ObreLix.Views.Controls;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FeatureManagement;

namespace ObreLix.ViewModels.TestPages
{
    public class InternalConsistencyPageViewModel : BaseTestPageViewModel
    {
        private ReferenceStatementViewerViewModel referenceStatementViewerViewModel;
        private IIcStatementPageService IcStatementPageService;
        /// <summary>
        /// While true, a primary click in the reference viewer is read as the user picking a
        /// reference for the open flyout's item. Only AddManualReference sets it to true.
        /// </summary>
        private bool inManualReferenceMode;
        private IRelayCommand cancelReferencingCommand;

        public IcFlyoutViewModel ContextFlyoutViewModel { get; set; }
        /// <summary>
        /// Receives the page number and angle forwarded from the reference viewer; when left null,
        /// rotations in that viewer are dropped.
        /// </summary>
        public Action<int, int> OnRotateReferenceDocumentPage { get; set; }
        public ReferenceStatementViewerViewModel ReferenceStatementViewerViewModel
        {
            get { return referenceStatementViewerViewModel; }
            set { SetProperty(ref referenceStatementViewerViewModel, value); }
        }
        public bool InManualReferenceMode
        {
            get { return inManualReferenceMode; }
            set { SetProperty(ref inManualReferenceMode, value); }
        }
        public IRelayCommand CancelReferencingCommand
        {
            get
            {
                // Created on first read; a value assigned through the setter is returned instead
                // from then on.
                return cancelReferencingCommand ?? (cancelReferencingCommand = new RelayCommand(CancelManualReferencing));
            }
            set
            {
                cancelReferencingCommand = value;
            }
        }

        public InternalConsistencyPageViewModel(IWindowService _windowService, ITickmarkStampService _tickmarkStampService, bool _applyToDocumentAutomationEnabled, IIcStatementPageService _statementPageService, IDrawableItemsFactory drawableItemsFactory, IFeatureManager _featureManager, IFSSMetricLogger _pribevioMetricLogger, ILogger _logger) : base(_windowService, _statementPageService, _tickmarkStampService, drawableItemsFactory, _applyToDocumentAutomationEnabled, _featureManager, _pribevioMetricLogger, _logger)
        {
            // Hover handlers replace any earlier ones, while the click handlers are added with +=
            // so that both click kinds end manual reference mode alongside other subscribers.
            PrimaryStatementViewerViewModel.OnInteractiveItemHovered = OnItemHovered;
            PrimaryStatementViewerViewModel.OnInteractiveItemUnhovered = OnItemUnhovered;
            PrimaryStatementViewerViewModel.OnPrimaryClick += EndManualReferenceMode;
            PrimaryStatementViewerViewModel.OnSecondaryClick += EndManualReferenceMode;
            // Uses the featureManager and logger fields set by the base constructor, not the
            // parameters.
            ReferenceStatementViewerViewModel = new ReferenceStatementViewerViewModel(featureManager, logger);
            // The same service is also held by the base as statementPageService; this copy keeps
            // the typed interface for the reference calls below.
            IcStatementPageService = _statementPageService;
            ReferenceStatementViewerViewModel.OnPrimaryClick = ReferenceViewer_PrimaryClick;
            ReferenceStatementViewerViewModel.OnRotateDocumentPage = HandleRotateDocumentPage;
        }

        public override void ApplyToPage()
        {
            base.ApplyToPage();
            ReferenceStatementViewerViewModel.Refresh();
        }

        public override void RemoveFlyoutContextItem()
        {
            base.RemoveFlyoutContextItem();
            InManualReferenceMode = false;
            ReferenceStatementViewerViewModel.Refresh();
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(RemoveFlyoutContextItem)} action."));
        }

        protected override void RemoveSelectedReviewItems()
        {
            base.RemoveSelectedReviewItems();
            ReferenceStatementViewerViewModel.Refresh();
        }
        
        protected override void ApplySuggestionsByType(ReviewStatus status)
        {
            base.ApplySuggestionsByType(status);
            ReferenceStatementViewerViewModel.Refresh();
        }

        protected override bool TryOpenFlyoutForTargetedIndex(StatementPoint statementPoint, bool isSecondaryClick = false)
        {
            // The as-cast yields null if the base service is not the typed one, and then the base
            // class decides.
            var reviewContextItem = (statementPageService as IIcStatementPageService)?.GetReviewContextItemFromTarget(statementPoint);

            if (reviewContextItem != null)
            {
                // A secondary click first scrolls the primary viewer when the item sits on another
                // page, then opens the item's flyout; a primary click opens the index flyout at
                // the point instead.
                if (isSecondaryClick)
                {
                    if (reviewContextItem.ReviewItem.PageNumber != PrimaryStatementViewerViewModel.CurrentPage)
                    {
                        ScrollToReviewItem(reviewContextItem.ReviewItem);
                    }
                    OpenFlyout(reviewContextItem.ReviewItem, statementPoint);
                    return true;
                }
                else
                {
                    OpenFlyoutForIndex(statementPoint);
                    return true;
                }
            }

            return base.TryOpenFlyoutForTargetedIndex(statementPoint);

        }

        protected override bool TryApplySuggestionUnderCursor(StatementPoint statementPoint)
        {
            // The reference viewer is refreshed only when the base actually applied a suggestion.
            var result = base.TryApplySuggestionUnderCursor(statementPoint);
            if (result)
            {
                ReferenceStatementViewerViewModel.Refresh();
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void ApplySuggestionFromFlyout(ReviewItemSuggestion reviewItemSuggestion, FlyoutViewModel flyoutViewModel)
        {
            base.ApplySuggestionFromFlyout(reviewItemSuggestion, flyoutViewModel);
            ReferenceStatementViewerViewModel.Refresh();
        }

        protected override ReviewType ReviewType => ReviewType.InternalConsistency;
        protected override string ReviewSidebarTitle => Properties.Resources.ReviewSidebar_Title_IC;

        protected override FlyoutViewModel GetContextFlyoutViewModel()
        {
            return ContextFlyoutViewModel;
        }

        protected override void RemoveContextFlyoutViewModel()
        {
            // Clearing both makes GetContextFlyoutViewModel return null, which lets
            // OnItemUnhovered reset the reference viewer again.
            FlyoutContextItem = null;
            ContextFlyoutViewModel = null;
        }

        protected override void OpenFlyout(ReviewItem reviewItem, StatementPoint statementPoint)
        {
            // Only items with a tickmark location other than the default rectangle get this
            // flyout; every other item goes through the base flyout.
            if (reviewItem.TickmarkLocation != default(System.Drawing.RectangleF))
            {
                FlyoutContextItem = reviewItem;
                // The custom tickmarks view model is built before the context flyout because the
                // flyout's OpenCustomTickmarks command reads it.
                CreateCustomTickmarksFlyoutViewModel(reviewItem);
                CreateContextFlyout(statementPoint, reviewItem);
                windowService.OpenFlyout(GetContextFlyoutViewModel());
                return;
            }

            base.OpenFlyout(reviewItem, statementPoint);
        }

        protected override void CreateContextFlyout(StatementPoint position, ReviewItem contextItem)
        {
            // Without a context item the flyout gets no item and no tickmark service, and takes
            // read-only from IsReadOnly; with an item it takes read-only from the review sidebar.
            if (contextItem == null)
            {
                ContextFlyoutViewModel = new IcFlyoutViewModel(null, null, new FlyoutLocation(position.Page, new System.Drawing.PointF((float)position.X, (float)position.Y)), logger, IsReadOnly)
                {
                    Remove = new RelayCommand(RemoveFlyoutContextItem),
                    KeyDownCommentHandler = new RelayCommand(CloseFlyout)
                };
            }
            else
            {
                ContextFlyoutViewModel = new IcFlyoutViewModel(contextItem, tickmarkStampService, new FlyoutLocation(position.Page, new System.Drawing.PointF((float)position.X, (float)position.Y)), logger, ReviewSidebarViewModel.IsReadonly);

                var linkedReferences = IcStatementPageService.GetLinkedReferences(contextItem).ToList();
                // Linked references are added with true and candidates with false, so the flyout
                // can tell them apart.
                ContextFlyoutViewModel.AddReferences(linkedReferences, contextItem, true);
                // Candidate references are looked up using the context item's Amount.
                var suggestedReferences = IcStatementPageService.GetUnlinkedReferences(contextItem, contextItem.Amount).ToList();
                ContextFlyoutViewModel.AddReferences(suggestedReferences, contextItem, false);

                ContextFlyoutViewModel.Remove = new RelayCommand(RemoveFlyoutContextItem);
                ContextFlyoutViewModel.KeyDownCommentHandler = new RelayCommand(CloseFlyout);
                ContextFlyoutViewModel.OpenCustomTickmarks = new RelayCommand(() =>
                {
                    // The tickmark selected in the context flyout is copied over so the custom
                    // tickmarks flyout opens with it selected.
                    customTickmarksFlyoutViewModel.SelectedTickmark = GetContextFlyoutViewModel().SelectedTickmark;
                    windowService.OpenCustomTickmarkFlyout(customTickmarksFlyoutViewModel);
                    logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(ContextFlyoutViewModel.OpenCustomTickmarks)} action."));
                });
                ContextFlyoutViewModel.OnReferenceHovered = NavigateToReferenceLocation;
                ContextFlyoutViewModel.LinkReference = LinkReferenceToContextItem;
                ContextFlyoutViewModel.UnlinkReference = UnlinkReferenceFromContextItem;
                ContextFlyoutViewModel.ShowAddManualReference = AddManualReference;

                // Only suggestions carry a comment to show; plain review items skip this step.
                if (contextItem is ReviewItemSuggestion comment)
                {
                    SetCommentForContextFlyout(ContextFlyoutViewModel, comment);
                }
            }
        }

        protected override void SetPribevioDocument(IPribevioDocument pribevioDocument, Dictionary<int, IDrawablePage> drawablePages, bool isReadOnly)
        {
            base.SetPribevioDocument(pribevioDocument, drawablePages, isReadOnly);

            // The reference viewer reads the same document through its cached stream.
            ReferenceStatementViewerViewModel.DocumentByteStream = pribevioDocument.GetCachedStream();
                      
            // If the service throws while giving its reference pages, the message goes only to the
            // debugger output and the rest of the setup still runs.
            try
            {
                ReferenceStatementViewerViewModel.DrawablePages = IcStatementPageService.ReferencePages;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Log(0, string.Empty, ex.Message);
            }

            // The reference viewer is always read-only here; only the status text depends on
            // whether the primary viewer is read-only.
            ReferenceStatementViewerViewModel.IsReadOnly = true;
            if (PrimaryStatementViewerViewModel.IsReadOnly)
            {
                ReferenceStatementViewerViewModel.StatusString = string.Format(Properties.Resources.StatementViewer_DocumentName_Readonly, pribevioDocument.DisplayName);
            }
            else
            {
                ReferenceStatementViewerViewModel.StatusString = string.Format(Properties.Resources.StatementViewer_DocumentName_ReferenceOnly, pribevioDocument.DisplayName);
            }
            ReferenceStatementViewerViewModel.TotalPages = pribevioDocument.GetNumPages();
            // Each newly set document restarts the reference viewer at page 1, with a new search
            // service and no shapes.
            ReferenceStatementViewerViewModel.CurrentPage = 1;
            ReferenceStatementViewerViewModel.SearchingService = new SearchingService(pribevioDocument, logger);
            ReferenceStatementViewerViewModel.DrawableShapes = new List<IDrawableShape>();
            SetupScrollbarHighlights();
        }

        private void NavigateToReferenceLocation(IndexedLocation indexedLocation)
        {
            try
            {
                // The page is set before scrolling so the selection rectangle is placed on the
                // right page.
                ReferenceStatementViewerViewModel.CurrentPage = indexedLocation.PageNumber;
                ReferenceStatementViewerViewModel.ScrollAndSelect(new StatementPoint
                {
                    Page = indexedLocation.PageNumber,
                    X = indexedLocation.Left,
                    Y = indexedLocation.Top,
                    Width = indexedLocation.Width,
                    Height = indexedLocation.Height
                });
            }
            catch (Exception ex)
            {
                // Errors are logged instead of thrown, as this runs from hover events in both the
                // primary viewer and the flyout.
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(NavigateToReferenceLocation)}", ex));
            }
        }

        /// <summary>
        /// Suggestions are checked first; only when none is found is a review item looked up, and
        /// that lookup also reports whether the item is a finding.
        /// </summary>
        private void OnItemHovered(StatementPoint statementPoint)
        {
            // Try to find a review item under the cursor
            ReviewItem hoveredItem = IcStatementPageService.GetSuggestion(statementPoint);
            bool isFinding = false;
            if (hoveredItem == null)
            {
                hoveredItem = IcStatementPageService.GetReviewItem(statementPoint, out isFinding);
            }

            if (hoveredItem == null)
            {
                return;
            }

            // If this item is locked, don't do stuff
            if (hoveredItem.Status == ReviewStatus.Locked)
            {
                return;
            }

            var linkedReference = IcStatementPageService.GetLinkedReferences(hoveredItem).FirstOrDefault();

            // A non-finding with a linked reference shows its first one; a finding, or an item
            // with no links, shows the finding's indexed location instead.
            if (linkedReference != null && !isFinding)
            {
                NavigateToReferenceLocation(linkedReference);
                return;
            }

            var indexValue = IcStatementPageService.GetFindingIndexedLocation(hoveredItem);
            NavigateToReferenceLocation(indexValue.IndexedLocation);
        }

        private void OnItemUnhovered()
        {
            // While a context flyout is open the reference viewer keeps its position, so the user
            // can still see the location hovered from the flyout.
            if (ContextFlyoutViewModel != null)
            {
                return;
            }
            ReferenceStatementViewerViewModel.ClearCenterStatementPoint();
            ReferenceStatementViewerViewModel.Refresh();
        }

        private void LinkReferenceToContextItem(IndexedLocation indexedLocation)
        {
            // Links to the item whose flyout is open, passing 0 as the value, whereas a manual
            // pick passes the value found at the clicked point.
            IcStatementPageService.AddReference(FlyoutContextItem, indexedLocation, 0);
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(LinkReferenceToContextItem)} action."));
        }

        private void UnlinkReferenceFromContextItem(IndexedLocation indexedLocation)
        {
            IcStatementPageService.RemoveReference(FlyoutContextItem, indexedLocation);
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(UnlinkReferenceFromContextItem)} action."));
        }

        private void ReferenceViewer_PrimaryClick(StatementPoint statementPoint)
        {
            if (!InManualReferenceMode)
            {
                return;
            }

            // A pick needs a flyout item to attach to; without one, the click is ignored and the
            // mode stays on.
            if (FlyoutContextItem == null)
            {
                return;
            }

            // If no indexed value lies under the click, nothing is linked and manual mode stays
            // on, but the viewer flags below are still reset.
            var indexedValue = IcStatementPageService.GetIndexedValue(statementPoint);
            if (indexedValue != null)
            {
                IcStatementPageService.AddReference(FlyoutContextItem, indexedValue.IndexedLocation, indexedValue.Value);
                // The new link is also shown in the open flyout as linked, so it appears without
                // reopening the flyout.
                ContextFlyoutViewModel.AddReference(indexedValue, FlyoutContextItem, true);
                InManualReferenceMode = false;
            }

            // Hands editing back to the primary viewer and keeps the reference viewer read-only.
            PrimaryStatementViewerViewModel.IsReadOnly = false;
            ReferenceStatementViewerViewModel.IsReadOnly = true;
            ReferenceStatementViewerViewModel.Refresh();
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(ReferenceViewer_PrimaryClick)} action."));
            
        }

        private void AddManualReference()
        {
            InManualReferenceMode = true;
        }

        private void CancelManualReferencing()
        {
            InManualReferenceMode = false;
        }

        private void HandleRotateDocumentPage(int pageNumber, int angle)
        {
            OnRotateReferenceDocumentPage?.Invoke(pageNumber, angle);
        }

        /// <summary>
        /// The clicked point is ignored; any primary or secondary click in the primary viewer ends
        /// manual picking.
        /// </summary>
        private void EndManualReferenceMode(StatementPoint obj)
        {
            InManualReferenceMode = false;
        }
    }
}
