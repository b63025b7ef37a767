/*
 * Abstract view model for a document viewer: it holds the bindable viewer state (document stream,
 * cursor and center points, drawable shapes, page, zoom, rotation and search results) and exposes
 * commands that the view binds to. Each command is created on its first read and either changes
 * that state directly or hands off to an abstract handler that a derived class implements.
 * Changing CurrentPage or TotalPages makes the next and previous page commands re-check whether
 * they can run, and that check also calls OnPageChanged. Rotation either asks the owner to rotate
 * one page through OnRotateDocumentPage or turns the whole view through RotationAngle, depending
 * on a feature flag.
 */
#region Namespace

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using IxdeLia.Index.Processor;
using IxdeLia.Index.Processor.Search;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Models.Enum;
using ObreLix.Services.Logging;
using ObreLix.Views.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

#endregion
namespace ObreLix.ViewModels.Controls.DocumentViewer
{
	public abstract class BaseStatementViewerViewModel : ObservableObject
	{
		#region Member variables

		/// <summary>
		/// May be null, since every log call here goes through a null-conditional.
		/// </summary>
		protected readonly ILogger logger;
		/// <summary>
		/// Read by both rotate commands each time they run, with no null check.
		/// </summary>
		protected readonly Microsoft.FeatureManagement.IFeatureManager featureManager;

		private Stream documentByteStream;

		private RectangleF lastClickedPageBounds;

		protected StatementPoint centerStatementPoint;

		private IRelayCommand rightMouseReleaseCommand;

		private IRelayCommand leftButtonReleaseCommand;

		private IRelayCommand leftButtonPressCommand;

		private IRelayCommand<KeyEvents> keyButtonPressCommand;

		private List<IDrawableShape> drawableShapes;

		private StatementPoint cursorStatementPoint;

		private bool calculationMode = false;

		private EventType currentEvent;

		private System.Windows.Forms.Cursor cursor;

		private IRelayCommand paintCommand;

		/// <summary>
		/// Receives the current page and a signed quarter turn: -90 from RotateLeftCommand, 90 from
		/// RotateRightCommand. It is raised only when the PerPageRotation feature is on, and
		/// nothing happens if no handler is attached.
		/// </summary>
		public Action<int, int> OnRotateDocumentPage;

		/// <summary>
		/// The rotate commands step this by 90 modulo 360. A value that starts at 0 therefore stays
		/// at 0, 90, 180 or 270, but the public setter accepts any number.
		/// </summary>
		private int rotationAngle = 0;

		private RelayCommand zoomOutCommand;

		private RelayCommand zoomInCommand;

		/// <summary>
		/// Moves by one per zoom command, and this class sets no lower or upper limit.
		/// </summary>
		private int zoomFactor;

		/// <summary>
		/// One-based: PreviousPageCommand is disabled while this is 1.
		/// </summary>
		private int currentPage = 1;

		private int totalPages;

		private RelayCommand nextPageCommand;

		private RelayCommand previousPageCommand;

		private IAsyncRelayCommand rotateLeftCommand;

		private IAsyncRelayCommand rotateRightCommand;

		private string statusString = String.Empty;

		private bool searchBoxOpen;

		private IRelayCommand toggleSearchBoxCommand;

		private IAsyncRelayCommand<string> searchCommand;

		private IAsyncRelayCommand showMoreSearchResultsCommand;

		private RelayCommand resetSearchCommand;

		private string resultCount;

		private bool showMoreSearchResults;

		private ObservableCollection<SearchResult> searchResults;

		private IRelayCommand<SearchResult> scrollToSearchResultLocationCommand;

		private bool isReadOnly = false;

		private List<ScrollbarHighlight> scrollbarDrawableShapes;
		#endregion

		public BaseStatementViewerViewModel(Microsoft.FeatureManagement.IFeatureManager _featureManager,ILogger _logger)
		{
			featureManager = _featureManager;
			logger = _logger;
		}
		#region Public Properties

		public Stream DocumentByteStream
		{
			get => documentByteStream;
			set => SetProperty(ref documentByteStream, value);
		}

		public RectangleF LastClickedPageBounds
		{
			get => lastClickedPageBounds;
			set => SetProperty(ref lastClickedPageBounds, value);
		}

		public virtual StatementPoint CenterStatementPoint
		{
			get => centerStatementPoint;
			set => SetProperty(ref centerStatementPoint, value);
		}

		public IRelayCommand RightMouseReleaseCommand
		{
			// The getter creates the command on first access and caches it in the field. A value
			// assigned through the setter replaces it.
			get => rightMouseReleaseCommand ?? (rightMouseReleaseCommand = new RelayCommand(HandleRightMouseReleaseCommand));
			set => SetProperty(ref rightMouseReleaseCommand, value);
		}

		public IRelayCommand LeftButtonReleaseCommand
		{
			get => leftButtonReleaseCommand ?? (leftButtonReleaseCommand = new RelayCommand(HandleLeftButtonRelease));
			set => SetProperty(ref leftButtonReleaseCommand, value);
		}

		public IRelayCommand LeftButtonPressCommand
		{
			get => leftButtonPressCommand ?? (leftButtonPressCommand = new RelayCommand(HandleLeftButtonPressCommand));
			set => SetProperty(ref leftButtonPressCommand, value);
		}

		public IRelayCommand<KeyEvents> KeyButtonPressCommand
		{
			get => keyButtonPressCommand ?? (keyButtonPressCommand = new RelayCommand<KeyEvents>((key) =>
			   {
				   HandleKeyButtonPressCommand(key);
			   }));
			set => SetProperty(ref keyButtonPressCommand, value);
		}

		public List<IDrawableShape> DrawableShapes
		{
			get => drawableShapes;
			set => SetProperty(ref drawableShapes, value);
		}

		public StatementPoint CursorStatementPoint
		{
			get => cursorStatementPoint;
			set
			{
				SetProperty(ref cursorStatementPoint, value);
				// Runs on every assignment, including one that leaves the value unchanged, because
				// the result of SetProperty is ignored.
				OnCursorStatementPointChanged();
			}
		}

		public bool CalculationMode
		{
			get => calculationMode;
			set => SetProperty(ref calculationMode, value);
		}

		public EventType CurrentEvent
		{
			get => currentEvent;
			set => SetProperty(ref currentEvent, value);
		}

		public System.Windows.Forms.Cursor Cursor
		{
			get => cursor;
			set => SetProperty(ref cursor, value);
		}

		public IRelayCommand PaintCommand => paintCommand ?? (paintCommand = new RelayCommand(Paint));

		public int RotationAngle
		{
			get => rotationAngle;
			set => SetProperty(ref rotationAngle, value);
		}

		public RelayCommand ZoomOutCommand => zoomOutCommand ?? (zoomOutCommand = new RelayCommand(() =>
		{
			ZoomFactor--;
			logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $ZoomOutCommand command."));
		}));

		public RelayCommand ZoomInCommand => zoomInCommand ?? (zoomInCommand = new RelayCommand(() =>
		{
			ZoomFactor++;
			logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $ZoomInCommand command."));
		}));

		public int ZoomFactor
		{
			get => zoomFactor;
			set
			{
				SetProperty(ref zoomFactor, value);
				ZoomOutCommand.NotifyCanExecuteChanged();
				ZoomInCommand.NotifyCanExecuteChanged();
			}
		}

		public int CurrentPage { get => currentPage;
			set {
				SetProperty(ref currentPage, value);
				// Reading these properties creates the commands if needed. Raising
				// CanExecuteChanged makes bound controls re-run the predicates, and those
				// predicates call OnPageChanged.
				NextPageCommand?.NotifyCanExecuteChanged();
				PreviousPageCommand?.NotifyCanExecuteChanged();
			}
		}

		public int TotalPages
		{
			get => totalPages;
			set
			{
				SetProperty(ref totalPages, value);
				NextPageCommand?.NotifyCanExecuteChanged();
				PreviousPageCommand?.NotifyCanExecuteChanged();
			}
		}

		public RelayCommand NextPageCommand => nextPageCommand ?? (nextPageCommand = new RelayCommand(() =>
		{
			CurrentPage++;
			logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $NextPageCommand command."));
		}, () =>
		{
			// The page-change hook lives in this predicate. It runs each time can-execute is
			// evaluated, so one page change can call it more than once, because both navigation
			// commands call it.
			OnPageChanged();
			// For example, with TotalPages 3 the command is enabled on pages 1 and 2 and disabled
			// on page 3.
			return CurrentPage < TotalPages;
		}));

		public RelayCommand PreviousPageCommand => previousPageCommand ?? (previousPageCommand = new RelayCommand(() =>
		{
			CurrentPage--;
			logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $PreviousPageCommand command."));
		}, () =>
		{
			OnPageChanged();
			// Enabled on every page other than 1, so for example it is enabled on page 2 of 5 and
			// disabled on page 1.
			return CurrentPage != 1;
		}));

		public IAsyncRelayCommand RotateLeftCommand
		{
			get
			{
				if (rotateLeftCommand == null)
				{
					rotateLeftCommand = new AsyncRelayCommand(async () =>
					{
                        // The flag is checked on every execution, so turning it on or off takes
                        // effect on the next rotation without rebuilding the command.
                        if (await featureManager.IsEnabledAsync("PerPageRotation"))
                            OnRotateDocumentPage?.Invoke(CurrentPage, -90);
                        else
                            RotationAngle = (RotationAngle + 270) % 360;
						logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $RotateLeftCommand command."));
					});
				}

				return rotateLeftCommand;
			}
		}

		public IAsyncRelayCommand RotateRightCommand
		{
			get
			{
				if (rotateRightCommand == null)
				{
					rotateRightCommand = new AsyncRelayCommand(async () =>
					{
                        if (await featureManager.IsEnabledAsync("PerPageRotation"))
                            OnRotateDocumentPage?.Invoke(CurrentPage, 90);
                        else
                            RotationAngle = (RotationAngle + 90) % 360;
						logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $RotateRightCommand command."));
					});
				}

				return rotateRightCommand;
			}
		}

		public bool SearchBoxOpen
		{
			get => searchBoxOpen;
			set => SetProperty(ref searchBoxOpen, value);
		}
		public IRelayCommand ToggleSearchBoxCommand
		{
			get => toggleSearchBoxCommand ?? (toggleSearchBoxCommand = new RelayCommand(() =>
			{
				SearchBoxOpen = !SearchBoxOpen;
			}));
		}

		public IAsyncRelayCommand<string> SearchCommand 
		{ 
			// Passes the command parameter, the search text, to StartSearching. Because the
			// command is async, it can report that a search is still running.
			get=> searchCommand?? (searchCommand = new AsyncRelayCommand<string>(StartSearching));
			set => searchCommand = value;
		}
		public IAsyncRelayCommand ShowMoreSearchResultsCommand
		{
			// Runs ShowMoreSearching, which the derived class uses to extend the current results.
			get => showMoreSearchResultsCommand ?? (showMoreSearchResultsCommand = new AsyncRelayCommand(ShowMoreSearching));
			set => SetProperty(ref showMoreSearchResultsCommand, value);
		}

		public RelayCommand ResetSearchCommand
		{
			get => resetSearchCommand ?? (resetSearchCommand = new RelayCommand(ResetSearch));
			set => SetProperty(ref resetSearchCommand, value);
		}

		public string ResultCount
		{
			get => resultCount;
			set => SetProperty(ref resultCount, value);
		}

		public bool ShowMoreSearchResults
		{
			get => showMoreSearchResults;
			set => SetProperty(ref showMoreSearchResults, value);
		}

		public ObservableCollection<SearchResult> SearchResults 
		{ 
			get => searchResults; 
			set => SetProperty(ref searchResults, value);
		}

		public IRelayCommand<SearchResult> ScrollToSearchResultLocationCommand
		{
			// Builds a command that forwards the clicked SearchResult to
			// ScrollToSearchResultLocation.
			get =>scrollToSearchResultLocationCommand ?? new RelayCommand<SearchResult>(ScrollToSearchResultLocation);
			set => SetProperty(ref scrollToSearchResultLocationCommand, value);
		}
		public bool IsReadOnly
		{
			get => isReadOnly;
			set => SetProperty(ref isReadOnly, value);
		}

		public string StatusString
		{
			get => statusString;
			set => SetProperty(ref statusString, value);
		}
		public List<ScrollbarHighlight> ScrollbarDrawableShapes
		{
			get => scrollbarDrawableShapes;
			set => SetProperty(ref scrollbarDrawableShapes, value);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Called from the CursorStatementPoint setter after the new point is stored.
		/// </summary>
		protected abstract void OnCursorStatementPointChanged();

		/// <summary>
		/// Run by RightMouseReleaseCommand. The view supplies no parameter, so the handler works
		/// from state such as CursorStatementPoint and CurrentEvent.
		/// </summary>
		protected abstract void HandleRightMouseReleaseCommand();

		protected abstract void HandleLeftButtonPressCommand();

		protected abstract void HandleLeftButtonRelease();

		/// <summary>
		/// Receives the KeyEvents value passed to KeyButtonPressCommand.
		/// </summary>
		protected abstract void HandleKeyButtonPressCommand(KeyEvents key);

		#endregion

		/// <summary>
		/// Run by PaintCommand.
		/// </summary>
		public abstract void Paint();

		/// <summary>
		/// Called from the can-execute predicates of both page navigation commands, not from the
		/// CurrentPage setter directly.
		/// </summary>
		public abstract void OnPageChanged();

		public abstract void ScrollToSearchResultLocation(SearchResult searchResult);

		/// <summary>
		/// Run through SearchCommand with the typed text. The returned task is what the async
		/// command awaits.
		/// </summary>
		public abstract Task StartSearching(string text);
		public abstract Task ShowMoreSearching();
		/// <summary>
		/// Run by ResetSearchCommand.
		/// </summary>
		public abstract void ResetSearch();
	}
}
