/*
 * Drives the document picking screen for the engagement stored in the shared AppContext. Display
 * loads that engagement's files, sorts them by name and keeps them as the master list, while
 * Documents holds the filtered rows that are shown. The selection commands keep the three-state
 * select-all flag and the import button in step with the row checkboxes. Import requests the
 * selected files that AppContext.ResultEventArgs does not already record, merges the new successes
 * with earlier ones, and then either closes navigation or shows an error with retry and skip. Each
 * failure path rebuilds the commands on ErrorDataContext.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxdeLia.SuralinkIntegration.Extensions;
using IxdeLia.SuralinkIntegration.Mappers;
using IxdeLia.SuralinkIntegration.Services;
using AppContext = IxdeLia.SuralinkIntegration.Services.AppContext;
using IxdeLia.SuralinkIntegration.SuralinkApi.Exceptions;
using IxdeLia.SuralinkIntegration.SuraLinkApi;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementFiles;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.FileDownload;
using FileInfo = IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementFiles.FileInfo;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IxdeLia.SuralinkIntegration.ViewModels
{
    public class DocumentsListViewModel : ObservableObject, IViewModel
    {
        private readonly INavigationService navigationService;

        private readonly ISuraLinkApi suralinkApi;

        private readonly AppContext appContext;

        private readonly ILog logger;

        public OverlayViewModel OverlayDataContext { get; set; } = new();

        public ErrorPresentingViewModel ErrorDataContext { get; set; } = new();

        public string SelectedEngagement => appContext.SelectedEngagement?.Name;

        /// <summary>
        /// Unfiltered, name-sorted list from the last Display. FilterData always filters this list
        /// rather than Documents, so widening the search brings back rows that a narrower term hid.
        /// </summary>
        private ObservableCollection<DocumentViewModel> initialDocumentsList = new();

        private ObservableCollection<DocumentViewModel> documents = new();

        public ObservableCollection<DocumentViewModel> Documents
        {
            get => documents;

            // Every assignment also hides the overlay, which is how Display and FilterData end the
            // busy state.
            set
            {
                _ = SetProperty(ref documents, value);
                OverlayDataContext.IsOverlayVisible = false;
            }
        }

        /// <summary>
        /// Three states: true when every visible row is selected, false when none is, and null when
        /// only some are.
        /// </summary>
        private bool? allItemsSelected;

        public bool? AllItemsSelected
        {
            get => allItemsSelected;

            set => SetProperty(ref allItemsSelected, value);
        }

        private bool isImportBtnEnabled;

        public bool IsImportBtnEnabled
        {
            get => isImportBtnEnabled;

            set => SetProperty(ref isImportBtnEnabled, value);
        }

        private bool isBackBtnEnabled;

        public bool IsBackBtnEnabled
        {
            get => isBackBtnEnabled;

            set => SetProperty(ref isBackBtnEnabled, value);
        }

        private string searchTerm;

        public string SearchTerm
        {
            get => searchTerm;

            set
            {
                // SetProperty returns false for an equal value, so FilterData runs only on a real
                // change.
                if (SetProperty(ref searchTerm, value))
                {
                    FilterData();
                }
            }
        }

        public ICommand SelectAllDocumentsClickedCommand { get; }

        public ICommand SelectSingleDocumentClickedCommand { get; }

        public ICommand CancelCommand { get; }

        public IAsyncRelayCommand BackCommand { get; }

        public IAsyncRelayCommand ImportCommand { get; }

        public DocumentsListViewModel(INavigationService navigationService, ISuraLinkApi suraLinkApi, AppContext appContext, ILog logger)
        {
            this.navigationService = navigationService;
            suralinkApi = suraLinkApi;
            this.appContext = appContext;
            this.logger = logger;
            SelectAllDocumentsClickedCommand = new RelayCommand(SelectAllDocuments);
            SelectSingleDocumentClickedCommand = new RelayCommand<DocumentViewModel>(SelectSingleDocument);
            CancelCommand = new RelayCommand<Window>(CloseWindow);
            // AsyncRelayCommand wraps the awaited handlers so the UI thread is not blocked during
            // navigation and downloads.
            BackCommand = new AsyncRelayCommand(BackButtonHandler);
            ImportCommand = new AsyncRelayCommand(ImportButtonHandler);
        }

        private void CloseWindow(Window window)
        {
            window?.Close();
        }

        /// <summary>
        /// Applies AllItemsSelected as the wanted state to the visible rows only. Rows hidden by
        /// the filter keep their flags, and a null flag changes nothing. With no visible rows the
        /// loop never runs and the import button keeps its state.
        /// </summary>
        private void SelectAllDocuments()
        {
            foreach (var elem in Documents)
            {
                if (AllItemsSelected == true)
                {
                    elem.IsSelected = true;
                    IsImportBtnEnabled = true;
                }
                if (AllItemsSelected == false)
                {
                    elem.IsSelected = false;
                    IsImportBtnEnabled = false;
                }
            }
        }

        /// <summary>
        /// Ignores its argument and recomputes from every visible row, so it must run after the
        /// row's IsSelected has changed. Example: 3 rows with 2 selected gives import enabled and
        /// AllItemsSelected null. An empty list makes All true, so the flag becomes true while
        /// import stays disabled.
        /// </summary>
        private void SelectSingleDocument(DocumentViewModel document)
        {
            IsImportBtnEnabled = Documents.Any(d => d.IsSelected);
            if (Documents.All(doc => doc.IsSelected))
            {
                AllItemsSelected = true;
            }
            else if (!Documents.Any(doc => doc.IsSelected))
            {
                AllItemsSelected = false;
            }
            else
            {
                AllItemsSelected = null;
            }
        }

        private async Task BackButtonHandler()
        {
            try
            {
                await navigationService.Navigate<EngagementsListViewModel>();
            }
            catch (Exception error)
            {
                // The retry built here navigates to this same screen, not to the engagements list.
                HandleError<DocumentsListViewModel>("Error while going back to Engagements", "Engagements are not currently available");
                logger.Error("Exception: " + error.Message);
            }
        }

        /// <summary>
        /// Hides any old error, shows the download overlay and disables both buttons before the
        /// first await, so a second import or a back navigation cannot start mid-download.
        /// </summary>
        private async Task ImportButtonHandler()
        {
            ErrorDataContext.IsErrorMessageVisible = false;
            OverlayDataContext.OverlayHeader = "Downloading Documents";
            OverlayDataContext.OverlayMessage = "Your Documents are being downloaded, IxdeLia will be ready shortly.";
            OverlayDataContext.IsOverlayVisible = true;
            IsBackBtnEnabled = false;
            IsImportBtnEnabled = false;
            var list = new List<FileDownloadRequest>();
            // Skipping files already recorded means a retry after a partial failure requests only
            // what is still missing.
            foreach (var d in Documents.Where(d => d.IsSelected && !DocumentAlreadyDownloaded(d)))
            {
                list.Add(new FileDownloadRequest { AuditId = appContext.SelectedEngagement.Id, RequestId = d.RequestId, FileId = d.Id, FileName = d.Name, FileType = d.FileType });
            }
            try
            {
                var results = await suralinkApi.GetFiles(list);
                // A null FilePath marks a failed file. Successes become FileDownloadInfo entries,
                // and failures keep only their names for the error text.
                var result = results.Where(result => result.FilePath != null).Select(result => new FileDownloadInfo(result.FileName, result.FilePath, result.EngagementId, result.FileId, result.RequestId)).ToList();
                var failed = results.Where(result => result.FilePath == null).Select(result => result.FileName).ToList();
                // Earlier successes are appended so the result keeps every file fetched across
                // retries. For example, 2 files from a first attempt plus 1 now gives 3.
                if (appContext.ResultEventArgs.DownloadedFiles != null)
                {
                    result.AddRange(appContext.ResultEventArgs.DownloadedFiles);
                }
                // Replaces the shared result object; the first argument is true even when failed
                // is not empty.
                appContext.ResultEventArgs = new ResultEventArgs(true, result, failed);
                // Any failure keeps the screen open and lists the failed names one per line. Only
                // a full success closes navigation.
                if (failed.Count > 0)
                {
                    HandleFileError("Could not Import all Documents", string.Join("\n", failed));
                }
                else
                {
                    navigationService.Close();
                }
            }
            catch (SuralinkApiException error)
            {
                HandleFileError("Could not Import Documents", "There was an error importing your documents from SuraLink");
                logger.Error($"SuralinkAPIException: code({error.ResponseCode}) message({error.Message})");
            }
            catch (Exception error)
            {
                HandleFileError("Could not Import Documents", "There was an error importing your documents from SuraLink");
                logger.Error("Exception: " + error.Message);
            }
        }

        /// <summary>
        /// Trims the term, rebuilds Documents from the master list, then derives the header flag
        /// and import button from the visible rows. An empty result takes the first branch.
        /// Example: 5 rows with 2 selected, and a term that matches only those 2, gives import
        /// enabled and AllItemsSelected true.
        /// </summary>
        private void FilterData()
        {
            var trimmedSearchTerm = SearchTerm.Trim();
            Documents = initialDocumentsList.Where(e => e.Contains(trimmedSearchTerm)).ToObservable();
            if (Documents.All(d => !d.IsSelected))
            {
                IsImportBtnEnabled = false;
                AllItemsSelected = false;
            }
            else if (Documents.All(d => d.IsSelected))
            {
                IsImportBtnEnabled = true;
                AllItemsSelected = true;
            }
            else
            {
                IsImportBtnEnabled = true;
                AllItemsSelected = null;
            }
        }

        /// <summary>
        /// Runs on each visit to this screen. When the shared result lists failed downloads it asks
        /// navigation to close, but it does not return, so the reset and reload below still run.
        /// </summary>
        public async Task Display()
        {
            if (appContext.ResultEventArgs.FailedFileDownloads != null)
            {
                navigationService.Close();
            }
            initialDocumentsList.Clear();
            Documents.Clear();
            // Writes the field, not the property, so the search is cleared without calling
            // FilterData.
            searchTerm = string.Empty;
            AllItemsSelected = false;
            IsImportBtnEnabled = false;
            IsBackBtnEnabled = true;
            OverlayDataContext.OverlayHeader = "Fetching Documents";
            OverlayDataContext.OverlayMessage = "Your Documents are being loaded, IxdeLia will be ready shortly.";
            OverlayDataContext.IsOverlayVisible = true;

            try
            {
                var documents = await suralinkApi.GetEngagementFiles(appContext.SelectedEngagement.Id);
                // After this, Documents and the master list are the same collection instance until
                // the first filter replaces Documents.
                initialDocumentsList = documents.Select(DocumentMapper.ToViewModel).OrderBy(e => e.Name).ToObservable();
                Documents = initialDocumentsList;
            }
            catch (SuralinkApiException error)
            {
                // Clearing the cached engagements and the selection makes the engagements screen
                // fetch them again when retry navigates there.
                appContext.Engagements = null;
                appContext.SelectedEngagement = null;
                HandleError<EngagementsListViewModel>("Could not Fetch Documents", "There was an error fetching your documents from SuraLink");
                logger.Error($"SuralinkAPIException: code({error.ResponseCode}) message({error.Message})");
            }
            catch (Exception error)
            {
                appContext.Engagements = null;
                appContext.SelectedEngagement = null;
                HandleError<EngagementsListViewModel>("Could not Fetch Documents", "There was an error fetching your documents from SuraLink");
                logger.Error("Exception: " + error.Message);
            }
        }

        private void ShowErrorMessage(string header, string message)
        {
            ErrorDataContext.ErrorHeader = header;
            ErrorDataContext.ErrorMessage = message;
            ErrorDataContext.IsErrorMessageVisible = true;
        }

        /// <summary>
        /// Retry hides the error and navigates to screen T. Setting skip to null also sets CanSkip
        /// to false on the error view model.
        /// </summary>
        private void HandleError<T>(string header, string message) where T : ObservableObject, IViewModel
        {
            ShowErrorMessage(header, message);
            ErrorDataContext.RetryCommand = new AsyncRelayCommand(async () =>
            {
                ErrorDataContext.IsErrorMessageVisible = false;
                await navigationService.Navigate<T>();
            });
            ErrorDataContext.SkipCommand = null;
        }

        /// <summary>
        /// A null or empty record means nothing was downloaded yet. Otherwise the match is by text,
        /// so row Id 17 matches an entry whose FileId is "17".
        /// </summary>
        private bool DocumentAlreadyDownloaded(DocumentViewModel d)
        {
            var list = appContext.ResultEventArgs.DownloadedFiles;
            if (list == null || list.Count == 0)
                return false;
            return appContext.ResultEventArgs.DownloadedFiles.Any(dd => dd.FileId == d.Id.ToString());
        }
        /// <summary>
        /// Retry runs the whole import again, which skips files now recorded. Skip hides the error
        /// and navigates to this screen, whose Display reloads the list.
        /// </summary>
        private void HandleFileError(string header, string message)
        {
            ShowErrorMessage(header, message);
            ErrorDataContext.RetryCommand = new AsyncRelayCommand(ImportButtonHandler);
            ErrorDataContext.SkipCommand = new AsyncRelayCommand(async () =>
            {
                ErrorDataContext.IsErrorMessageVisible = false;
                await navigationService.Navigate<DocumentsListViewModel>();
            });
        }
    }
}
