/*
 * Drives a prior-year consistency review page. The base class supplies the primary statement
 * viewer, and this class adds a read-only reference viewer that shows the previous year's
 * document. SetVersion fills the reference viewer after the base has stored the version. When an
 * item on the primary side is hovered, the class looks up a suggestion or review item at that
 * point and scrolls the reference viewer to the item's first linked location. Unhovering clears
 * that highlight, except while a context flyout is open. Page rotations in the reference viewer
 * are passed on through OnRotateReferenceDocumentPage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Pages.PY;
using ObreLix.Properties;
using ObreLix.Services;
using ObreLix.Services.Logging;
using ObreLix.ViewModels.Controls;
using ObreLix.ViewModels.Controls.DocumentViewer;
using ObreLix.Views.Controls;
using ObreLix.Models.DataStorage;
using Microsoft.FeatureManagement;
using CommunityToolkit.Mvvm.Input;
using IxdeLia.Index.Processor.Models;
using IPyStatementPageService = ObreLix.Models.Drawing.Pages.PY.IPyStatementPageService;

namespace ObreLix.ViewModels.TestPages
{
    public class PriorYearConsistencyViewModel : BaseTestPageViewModel
    {
        private ReferenceStatementViewerViewModel referenceStatementViewerViewModel;
        /// <summary>
        /// This is the same instance the constructor passes to the base as statementPageService,
        /// kept under the prior-year interface to reach reference pages, suggestions and linked
        /// references.
        /// </summary>
        private readonly IPyStatementPageService pyStatementPageService;

        public FlyoutViewModel ContextFlyoutViewModel { get; set; }

        /// <summary>
        /// Receives the page number and angle of each rotation made in the reference viewer; while
        /// it is null, rotations are not passed on.
        /// </summary>
        public Action<int, int> OnRotateReferenceDocumentPage { get; set; }

        public ReferenceStatementViewerViewModel ReferenceStatementViewerViewModel
        {
            get => referenceStatementViewerViewModel;
            set => SetProperty(ref referenceStatementViewerViewModel, value);
        }

        public PriorYearConsistencyViewModel(IWindowService windowService,
            ITickmarkStampService tickmarkStampService,
            bool _automationEnabled,
            IPyStatementPageService statementPageService,
            IDrawableItemsFactory _drawableItemsFactory,
            IFeatureManager _featureManager, IFSSMetricLogger _pribevioMetricLogger, ILogger _logger)
         : base(windowService, statementPageService, tickmarkStampService, _drawableItemsFactory, _automationEnabled, _featureManager, _pribevioMetricLogger, _logger)
        {
            // Must be created before the callback assignment below. featureManager and logger are
            // the fields the base constructor has already set.
            ReferenceStatementViewerViewModel = new ReferenceStatementViewerViewModel(featureManager, logger);
            pyStatementPageService = statementPageService;
            // These hover hooks let the primary viewer drive the reference viewer's position.
            PrimaryStatementViewerViewModel.OnInteractiveItemHovered = OnItemHovered;
            PrimaryStatementViewerViewModel.OnInteractiveItemUnhovered = OnItemUnhovered;
            ReferenceStatementViewerViewModel.OnRotateDocumentPage = HandleRotateDocumentPage;
        }

        public override void SetVersion(PRIBEVIOVersion version, bool readonlyView)
        {
            base.SetVersion(version, readonlyView);
            IPribevioDocument reference = version.PreviousYearDocument;

            // The stream and page count come from the prior-year document while the drawable pages
            // are fetched for pribevioVersion, the field set by base.SetVersion, so the base call must
            // run first.
            ReferenceStatementViewerViewModel.DocumentByteStream = reference.GetCachedStream();
            // If building the reference pages fails, the error is logged and swallowed so the rest
            // of the viewer setup still runs. DrawablePages then keeps its earlier value.
            try
            {
                ReferenceStatementViewerViewModel.DrawablePages = pyStatementPageService.GetReferencePages(pribevioVersion);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, ex.Message, null));
                System.Diagnostics.Debugger.Log(0, string.Empty, ex.Message);
            }

            // The reference viewer is always read-only, whatever the readonlyView argument says.
            ReferenceStatementViewerViewModel.IsReadOnly = true;
            ReferenceStatementViewerViewModel.StatusString = string.Format(Properties.Resources.StatementViewer_DocumentName_Readonly, reference.DisplayName);
            // The page count is read through the IDocument interface of the prior-year document.
            ReferenceStatementViewerViewModel.TotalPages = ((IDocument)reference).GetNumPages();
            // Resets the viewer for the new document: page 1, a search service bound to the
            // reference document, and no shapes. Refresh then redraws the viewer with this state.
            ReferenceStatementViewerViewModel.CurrentPage = 1;
            ReferenceStatementViewerViewModel.SearchingService = new SearchingService(reference, logger);
            ReferenceStatementViewerViewModel.DrawableShapes = new List<IDrawableShape>();
            ReferenceStatementViewerViewModel.Refresh();
        }

        protected override ReviewType ReviewType => ReviewType.PreviousYearConsistency;

        protected override string ReviewSidebarTitle => Properties.Resources.ReviewSidebar_Title_PY;

        protected override FlyoutViewModel GetContextFlyoutViewModel()
        {
            return ContextFlyoutViewModel;
        }

        protected override void RemoveContextFlyoutViewModel()
        {
            FlyoutContextItem = null;
            ContextFlyoutViewModel = null;
        }

        /// <summary>
        /// Builds one of three flyouts at the clicked point. A null item gives an empty flyout. A
        /// suggestion gets a flyout plus its comment through SetCommentForContextFlyout. Any other
        /// review item gets a plain flyout. All three receive the same commands afterwards.
        /// </summary>
        protected override void CreateContextFlyout(StatementPoint position, ReviewItem contextItem)
        {
            if (contextItem == null)
            {
                ContextFlyoutViewModel = new FlyoutViewModel(
                        null,
                        tickmarkStampService,
                        new FlyoutLocation(position.Page, new PointF((float)position.X, (float)position.Y)), logger, IsReadOnly);
            }
            else
            {
                if (contextItem is ReviewItemSuggestion suggestion)
                {
                    ContextFlyoutViewModel = new FlyoutViewModel(
                        suggestion,
                        tickmarkStampService,
                        new FlyoutLocation(position.Page, new PointF((float)position.X, (float)position.Y)), logger, IsReadOnly);
                    SetCommentForContextFlyout(ContextFlyoutViewModel, suggestion);
                }
                else  
                    ContextFlyoutViewModel = new FlyoutViewModel(
                        contextItem,
                        tickmarkStampService,
                        new FlyoutLocation(position.Page, new PointF((float)position.X, (float)position.Y)), logger, IsReadOnly);
            }
              
            // The closing commands are attached after construction, so they apply whichever branch
            // created the flyout.
            ContextFlyoutViewModel.Remove = new RelayCommand(RemoveFlyoutContextItem);
            ContextFlyoutViewModel.KeyDownCommentHandler = new RelayCommand(CloseFlyout);
            ContextFlyoutViewModel.OpenCustomTickmarks = new RelayCommand(() =>
            {
                // GetContextFlyoutViewModel is read when the command runs, not when it is created.
                // After RemoveContextFlyoutViewModel it returns null, and this line would then
                // throw.
                customTickmarksFlyoutViewModel.SelectedTickmark = GetContextFlyoutViewModel().SelectedTickmark;
                windowService.OpenCustomTickmarkFlyout(customTickmarksFlyoutViewModel);
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OpenCustomTickmarks action.", null));
            });
        }

        /// <summary>
        /// When both exist at the same point, the suggestion is used instead of the review item.
        /// Only the first linked reference location is navigated to. Exceptions are logged and not
        /// rethrown, since this runs as a viewer callback.
        /// </summary>
        private void OnItemHovered(StatementPoint statementPoint)
        {
            try
            {
                var reviewItem = pyStatementPageService.GetSuggestion(statementPoint) ??
                                 pyStatementPageService.GetReviewItem(statementPoint);

                if (reviewItem == null)
                    return;

                var indexedLocation = pyStatementPageService.GetLinkedReferences(reviewItem).FirstOrDefault();
                if (indexedLocation != null)
                    NavigateToReferenceLocation(indexedLocation);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $OnItemHovered", ex));
            }           
        }

        /// <summary>
        /// While a context flyout is open, the reference highlight stays, so the linked location
        /// remains visible during editing.
        /// </summary>
        private void OnItemUnhovered()
        {
            if (ContextFlyoutViewModel != null) 
                return;
            ReferenceStatementViewerViewModel.ClearCenterStatementPoint();
            ReferenceStatementViewerViewModel.Refresh();
        }

        /// <summary>
        /// Left and Top of the indexed location become X and Y of the point, and Width and Height
        /// are copied as they are. For example, page 3 with Left 100 and Top 200 selects (100, 200)
        /// on page 3.
        /// </summary>
        private void NavigateToReferenceLocation(IndexedLocation indexedLocation)
        {
            ReferenceStatementViewerViewModel.ScrollAndSelect(new StatementPoint
            {
                Page = indexedLocation.PageNumber,
                X = indexedLocation.Left,
                Y = indexedLocation.Top,
                Width = indexedLocation.Width,
                Height = indexedLocation.Height
            });
        }

        /// <summary>
        /// Lets a handler be attached or swapped after construction, since the reference viewer's
        /// callback is bound once in the constructor.
        /// </summary>
        private void HandleRotateDocumentPage(int pageNumber, int angle)
        {
            OnRotateReferenceDocumentPage?.Invoke(pageNumber, angle);
        }
    }
}
