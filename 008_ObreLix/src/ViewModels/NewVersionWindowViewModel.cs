/*
 * Backs a WPF window where the user picks a current-year document and, optionally, a previous-year
 * document, then asks the version builder service to create a new version from them. One
 * observable collection holds a leading placeholder entry plus the stored document metadata, and a
 * collection view shows it sorted newest first. Files chosen through the import command are
 * validated, matched against stored documents by file hash, and appended to the collection when
 * they are new. Creating a version disables the inputs and passes both selections, the force-OCR
 * flag and a cancellation token source to the builder. The isImportingAndIndexing flag links the
 * create and cancel paths: cancel closes the window when the flag is false and cancels the running
 * build when it is true.
 */
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.Exceptions;
using ObreLix.Models.Settings;
using ObreLix.Properties;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.Logging;
using ObreLix.Services.OCR;
using ObreLix.ViewModels.Dialog;
using ObreLix.Views.Dialog;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreLix.ViewModels
{
    public class NewVersionWindowViewModel : ObservableObject
    {
        private readonly IWindowService windowService;
        private readonly IDocumentStorage documentStorage;
        private readonly IVersionBuilderService versionBuilderService;
        private readonly ILogger logger;
        private readonly IDocumentInputValidator documentInputValidator;
        private readonly IOcrProvider ocrSettingsProvider;
        private readonly GeneralSettings generalSettings;
        private readonly IFileHashProvider fileHashProvider;
        /// <summary>
        /// Set by CancelCreatingNewVersion and cleared by ProcessCancellation. While it is true,
        /// the cancel command's CanExecute returns false, so a second cancel cannot be issued
        /// during one cancellation.
        /// </summary>
        private bool isCanceling;
        /// <summary>
        /// Replaced with a new instance at the start of every CreateNewVersion run, and again in
        /// its finally block when the flag is still set. The cancel command cancels whichever
        /// instance is current at that moment.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Creates a source lazily only if the field is null. The constructor always assigns one,
        /// so in normal use the getter returns the current field.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                if (cancellationTokenSource == null)
                {
                    cancellationTokenSource = new CancellationTokenSource();
                }
                return cancellationTokenSource;
            }
        }

        /// <summary>
        /// A public field, not a property, so changing it raises no change notification. It is true
        /// from the start of CreateNewVersion until the build succeeds, is cancelled, or is reset
        /// in the finally block.
        /// </summary>
        public bool isImportingAndIndexing = false;

        private string currentYearValidationMessage;

        private string previousYearValidationMessage;

        private bool showCurrentYearValidationMessage;

        private bool showPreviousYearValidationMessage;

        private bool currentYearInputEnabled = true;

        private bool windowOkButtonEnabled = true;

        private bool previousYearInputEnabled = true;

        private int currentYearSelectedIndex;

        private VersionDocument currentYearSelectedItem;

        private int previousYearSelectedIndex;

        private VersionDocument previousYearSelectedItem;

        public Action OnNewVersionAdded { get; set; }

        public ObservableCollection<VersionDocument> VersionDocuments { get; set; }

        public ICollectionView Documents { get; set; }

        private bool showPreviousYearDropdown;

        private bool isOcrEnabled;

        private bool ocrCheckboxVisible;

        private bool forceOCR;
        /// <summary>
        /// Starts as the OK text. SetInputFieldStatuses switches it between this text and the
        /// loading text.
        /// </summary>
        private string windowOKButtonLabel = Properties.Resources.NewVersionWindow_OkButtonText;

        private bool progressBarVisible;

        private bool removeDocumentPYVisible;

        private AsyncRelayCommand createNewVersionCommand;

        private IRelayCommand cancelCommand;

        private ICommand currentYearDocumentSelectionChanged;

        private ICommand previousYearDocumentSelectionChanged;

        private ICommand removePYDocument;

        private ICommand importDocument;

        private ICommand toggleShowPreviousYearDropdown;

        /// <summary>
        /// OCR settings are read once here to decide whether the OCR checkbox is shown and what its
        /// initial state is. SetInputFieldStatuses(true) later reloads that state from the same
        /// settings.
        /// </summary>
        public NewVersionWindowViewModel(IWindowService _windowService, IDocumentStorage _documentStorage, IVersionBuilderService _versionBuilderService, IDocumentInputValidator _documentInputValidator, IOcrProvider _ocrSettingsProvider, ILogger _logger, GeneralSettings _generalSettings, IFileHashProvider fileHashProvider)
        {
            cancellationTokenSource = new CancellationTokenSource();
            windowService = _windowService;
            versionBuilderService = _versionBuilderService;
            documentStorage = _documentStorage;
            documentInputValidator = _documentInputValidator;
            logger = _logger;
            ocrSettingsProvider = _ocrSettingsProvider;
            OcrCheckboxVisible = ocrSettingsProvider.Settings.Enabled;
            IsOcrEnabled = ocrSettingsProvider.Settings.Enabled;
            generalSettings = _generalSettings;
            this.fileHashProvider = fileHashProvider;

            // The first entry is a placeholder with no id, path or name. Its ImportedAt of
            // DateTime.MaxValue keeps it at the top of the descending sort.
            VersionDocuments = new ObservableCollection<VersionDocument>
            {
                new VersionDocument
                {
                    ImportedAt = DateTime.MaxValue
                }
            };

            // Each stored metadata item becomes a VersionDocument that carries its DocumentId.
            // ProcessCancellation relies on a non-null DocumentId to tell stored documents apart
            // from newly imported ones.
            var documentsMetadata = documentStorage.GetDocumentsMetadata();

            foreach (var item in documentsMetadata)
            {
                VersionDocuments.Add(new VersionDocument()
                {
                  DocumentId = item.Id,
                  Path = item.DocumentPath,
                  Name = item.DisplayName,
                  ImportedAt = item.ImportedAt
                });
            }

            // The default view is shared by every binding to the same collection, so the sort
            // added below applies to all lists bound to VersionDocuments.
            Documents = CollectionViewSource.GetDefaultView(VersionDocuments);

            // For example, documents imported at 09:00 and 10:00 show the 10:00 one first, below
            // the MaxValue placeholder. Entries added later by ImportDocument with DateTime.Now
            // sort near the top.
            Documents.SortDescriptions.Add(new SortDescription("ImportedAt", ListSortDirection.Descending));
            cancellationTokenSource = new CancellationTokenSource();
            // Leaves the current-year dropdown empty. CurrentYearSelectedItem stays null, so the
            // create command stays disabled until a document is chosen.
            CurrentYearSelectedIndex = -1;
        }

        public string CurrentYearValidationMessage
        {
            get => currentYearValidationMessage;
            set
            {
                SetProperty(ref currentYearValidationMessage, value);
            }
        }

        public string PreviousYearValidationMessage
        {
            get => previousYearValidationMessage;
            set
            {
                SetProperty(ref previousYearValidationMessage, value);
            }
        }

        public bool ShowCurrentYearValidationMessage
        {
            get => showCurrentYearValidationMessage;
            set
            {
                SetProperty(ref showCurrentYearValidationMessage, value);
            }

        }

        public bool ShowPreviousYearValidationMessage
        {
            get => showPreviousYearValidationMessage;
            set
            {
                SetProperty(ref showPreviousYearValidationMessage, value);
            }
        }



        public int CurrentYearSelectedIndex
        {
            get => currentYearSelectedIndex;
            set
            {
                SetProperty(ref currentYearSelectedIndex, value);
            }
        }

        /// <summary>
        /// The setter re-queries the create command because CanCreateNewVersion depends on this
        /// value.
        /// </summary>
        public VersionDocument CurrentYearSelectedItem
        {
            get => currentYearSelectedItem;
            set
            {
                SetProperty(ref currentYearSelectedItem, value);
                CreateNewVersionCommand?.NotifyCanExecuteChanged();
            }
        }

        public int PreviousYearSelectedIndex
        {
            get => previousYearSelectedIndex;
            set
            {
                SetProperty(ref previousYearSelectedIndex, value);
            }
        }

        public VersionDocument PreviousYearSelectedItem
        {
            get => previousYearSelectedItem;
            set
            {
                SetProperty(ref previousYearSelectedItem, value);

            }
        }

        public bool ShowPreviousYearDropdown
        {
            get => showPreviousYearDropdown;
            set => SetProperty(ref showPreviousYearDropdown, value);
        }

        public bool IsOcrEnabled
        {
            get => isOcrEnabled;
            set => SetProperty(ref isOcrEnabled, value);
        }

        public bool OcrCheckboxVisible
        {
            get => ocrCheckboxVisible;
            set => SetProperty(ref ocrCheckboxVisible, value);
        }

        /// <summary>
        /// Logs on every assignment, even when the value does not change. The value is passed to
        /// CreateVersion and also decides which error message CreateNewVersion shows.
        /// </summary>
        public bool ForceOCR
        {
            get => forceOCR;
            set
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "Setting $ForceOCR in $NewVersionWindowViewModel."));
                SetProperty(ref forceOCR, value);
            }

        }

        public bool CurrentYearInputEnabled
        {
            get => currentYearInputEnabled;
            set => SetProperty(ref currentYearInputEnabled, value);
        }

        /// <summary>
        /// Also re-queries the create command, because CanCreateNewVersion reads this flag.
        /// </summary>
        public bool WindowOkButtonEnabled
        {
            get => windowOkButtonEnabled;
            set
            {
                SetProperty(ref windowOkButtonEnabled, value);
                CreateNewVersionCommand?.NotifyCanExecuteChanged();
            }
        }

        public bool PreviousYearInputEnabled
        {
            get => previousYearInputEnabled;
            set => SetProperty(ref previousYearInputEnabled, value);
        }

        public bool ProgressBarVisible
        {
            get => progressBarVisible;
            set => SetProperty(ref progressBarVisible, value);
        }
        public string WindowOKButtonLabel
        {
            get => windowOKButtonLabel;
            set => SetProperty(ref windowOKButtonLabel, value);
        }

        public bool RemoveDocumentPYVisible
        {
            get => removeDocumentPYVisible;
            set => SetProperty(ref removeDocumentPYVisible, value);
        }

        /// <summary>
        /// Created on first read, with CanCreateNewVersion as its guard. The setter replaces the
        /// command without re-querying it.
        /// </summary>
        public AsyncRelayCommand CreateNewVersionCommand
        {
            get => createNewVersionCommand ?? (createNewVersionCommand = new AsyncRelayCommand(CreateNewVersion, CanCreateNewVersion));
            set => createNewVersionCommand = value;
        }

        /// <summary>
        /// Returns true only when the OK button is enabled and a current-year item is selected; the
        /// previous-year document is optional. For example, after SetInputFieldStatuses(false) this
        /// returns false even with a selection.
        /// </summary>
        private bool CanCreateNewVersion()
        {
            return WindowOkButtonEnabled && CurrentYearSelectedItem != null;
        }

        public IRelayCommand CancelCommand
        {
            // CanExecute reads isCanceling. Any code that changes that field must call
            // NotifyCanExecuteChanged, as CreateNewVersion, CancelCreatingNewVersion and
            // ProcessCancellation do.
            get => cancelCommand ?? (cancelCommand = new RelayCommand(CancelCreatingNewVersion, () => !isCanceling));
            // Assigns only while no command exists yet. Once the getter has created one, later
            // assignments are ignored.
            set
            {
                if (cancelCommand == null)
                {
                    SetProperty(ref cancelCommand, value);
                }
            }
        }

        public ICommand CurrentYearDocumentSelectionChanged
        {
            get
            {
                if (currentYearDocumentSelectionChanged == null)
                {
                    // A null document, such as a cleared selection, only hides the message. A
                    // non-null document re-enables previous-year input, which ImportDocument
                    // disables after a failed current-year validation.
                    currentYearDocumentSelectionChanged = new RelayCommand<VersionDocument>((document) =>
                    {
                        ShowCurrentYearValidationMessage = false;

                        if (document != null)
                        {
                            PreviousYearInputEnabled = true;
                            CurrentYearSelectedItem = document;
                        }
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $CurrentYearDocumentSelectionChanged command."));
                    });
                }
                return currentYearDocumentSelectionChanged;
            }
        }

        public ICommand PreviousYearDocumentSelectionChanged
        {
            get
            {
                if (previousYearDocumentSelectionChanged == null)
                {
                    // Only a non-null selection shows the remove button. A null selection leaves
                    // the previous-year item unchanged.
                    previousYearDocumentSelectionChanged = new RelayCommand<VersionDocument>((document) =>
                    {
                        ShowPreviousYearValidationMessage = false;

                        if (document != null)
                        {
                            PreviousYearSelectedItem = document;
                            RemoveDocumentPYVisible = true;
                        }
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PreviousYearDocumentSelectionChanged command."));
                    });
                }
                return previousYearDocumentSelectionChanged;
            }
        }

        public ICommand RemovePYDocument
        {
            get
            {
                if (removePYDocument == null)
                {
                    // Clears both the item and the index so the dropdown shows nothing. A later
                    // build then receives null in the previous-year slot.
                    removePYDocument = new RelayCommand(() =>
                    {
                        PreviousYearSelectedItem = null;
                        PreviousYearSelectedIndex = -1;
                        RemoveDocumentPYVisible = false;
                        ShowPreviousYearValidationMessage = false;
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $RemovePYDocument command."));
                    });
                }
                return removePYDocument;
            }
        }


        public ICommand ImportDocument
        {
            get
            {
                if (importDocument == null)
                {
                    // The parameter chooses the target dropdown. "CurrentYearDropdown" means
                    // current year; any other value, including null, is treated as the
                    // previous-year dropdown.
                    importDocument = new RelayCommand<string>((elementName) =>
                    {
                        try
                        {
                            // The validator's boolean argument is true for the current-year check
                            // and false for the previous-year check. Its out message is stored
                            // even when validation passes.
                            var document = windowService.SelectFileDialog(".pdf", generalSettings.SupportedFileTypes);
                            if (elementName == "CurrentYearDropdown")
                            {
                                CurrentYearSelectedIndex = -1;
                                ShowCurrentYearValidationMessage = !documentInputValidator.ValidateDocumentInput(document, true, out string validationMessage);
                                CurrentYearValidationMessage = validationMessage;
                            }
                            else
                            {
                                PreviousYearSelectedIndex = -1;
                                ShowPreviousYearValidationMessage = !documentInputValidator.ValidateDocumentInput(document, false, out string validationMessage);
                                PreviousYearValidationMessage = validationMessage;
                                // Shown whenever the dialog returned a non-blank path, even if
                                // validation of that path failed.
                                RemoveDocumentPYVisible = string.IsNullOrWhiteSpace(document) ? false : true;
                            }
                            // Runs for both dropdowns but reads only the current-year flag. A
                            // failed current-year validation therefore keeps previous-year input
                            // disabled until a valid current-year choice is made.
                            PreviousYearInputEnabled = !ShowCurrentYearValidationMessage;

                            // Stops when either message is visible, including one left over from
                            // an earlier import into the other dropdown, or when the dialog
                            // returned no path.
                            if (ShowCurrentYearValidationMessage || ShowPreviousYearValidationMessage || string.IsNullOrWhiteSpace(document))
                            {
                                return;
                            }


                            var documentName = Path.GetFileName(document);
                            // Hashes the chosen file and asks storage for the stored path with the
                            // same hash. If an entry with that path exists, it is reused, so
                            // importing identical content twice adds no duplicate. A null or empty
                            // stored path matches nothing.
                            var documentPath = GetEquivalentDocumentFromAppdata(document);
                            var newVersionDocument = VersionDocuments.FirstOrDefault(k => !string.IsNullOrEmpty(documentPath) && k.Path == documentPath);

                            // The new entry has no DocumentId, which marks it as not yet stored
                            // for ProcessCancellation. It keeps the original file path.
                            if (newVersionDocument == null)
                            {
                                newVersionDocument = new VersionDocument
                                {
                                    Path = document,
                                    Name = documentName,
                                    ImportedAt = DateTime.Now
                                };
                                VersionDocuments.Add(newVersionDocument);
                            }

                            if (elementName == "CurrentYearDropdown")
                            {
                                CurrentYearSelectedItem = newVersionDocument;
                            }
                            else
                            {
                                PreviousYearSelectedItem = newVersionDocument;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures from the dialog, validation or hashing are logged and not
                            // rethrown, so the command does not fault the UI.
                            logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $ImportDocument", ex));
                        }
                    });
                }
                return importDocument;
            }
        }

        public ICommand ToggleShowPreviousYearDropdown
        {
            get
            {
                if (toggleShowPreviousYearDropdown == null)
                {
                    toggleShowPreviousYearDropdown = new RelayCommand(() =>
                    {
                        // Only flips visibility; any previous-year selection stays in place.
                        ShowPreviousYearDropdown = !ShowPreviousYearDropdown;
                    });
                }
                return toggleShowPreviousYearDropdown;
            }
        }

        public void CloseWindow()
        {
            windowService.Close(this);
        }

        /// <summary>
        /// Passing false disables input and shows the loading label but does not show the progress
        /// bar, which CreateNewVersion sets itself. Passing true hides the bar and resets the OCR
        /// state from settings rather than to the user's earlier choice.
        /// </summary>
        public void SetInputFieldStatuses(bool enabled)
        {
            if (enabled == true)
            {
                ProgressBarVisible = false;
                WindowOkButtonEnabled = true;
                CurrentYearInputEnabled = true;
                PreviousYearInputEnabled = true;
                IsOcrEnabled = ocrSettingsProvider.Settings.Enabled;
                WindowOKButtonLabel = Properties.Resources.NewVersionWindow_OkButtonText;
            }
            else
            {

                WindowOkButtonEnabled = false;
                CurrentYearInputEnabled = false;
                PreviousYearInputEnabled = false;
                IsOcrEnabled = false;
                WindowOKButtonLabel = Properties.Resources.NewProjectWindow_StartLoading;
            }

        }

        /// <summary>
        /// A linear search through VersionDocuments in collection order, with the placeholder at
        /// position 0. For example, a match on the third item sets index 2. If no id matches,
        /// neither selection property changes.
        /// </summary>
        public void SelectPriorYearDocument(string documentId)
        {
            VersionDocument priorYearDocument = null;
            int index = -1;
            foreach (VersionDocument document in VersionDocuments)
            {
                index++;
                if (document.DocumentId == documentId)
                {
                    priorYearDocument = document;
                    break;
                }
            }
            if (priorYearDocument != null)
            {
                PreviousYearSelectedItem = priorYearDocument;
                PreviousYearSelectedIndex = index;
            }
        }

        private async Task CreateNewVersion()
        {
            try
            {
                // The flag is set first, and the cancel command is refreshed, so that cancel now
                // stops the build instead of closing the window.
                isImportingAndIndexing = true;
                CancelCommand.NotifyCanExecuteChanged();
                ProgressBarVisible = true;
                SetInputFieldStatuses(false);
                // A new source for each run, so a token cancelled in an earlier run cannot cancel
                // this one.
                cancellationTokenSource = new CancellationTokenSource();
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Always two slots: current year first, then previous year, which may be null.
                var newVersionDocuments = new VersionDocument[] { CurrentYearSelectedItem, PreviousYearSelectedItem };
                try
                {
                    // On a true result the flag is cleared, so the finally block leaves the inputs
                    // disabled and OnNewVersionAdded takes over. On a false result the flag stays
                    // set, so the finally block restores the inputs.
                    if (await versionBuilderService.CreateVersion(newVersionDocuments, ForceOCR, cancellationTokenSource))
                    {
                        isImportingAndIndexing = false;
                        CancelCommand.NotifyCanExecuteChanged();
                        logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $CreateNewVersionCommand command."));
                        OnNewVersionAdded?.Invoke();
                    }

                }
                catch (OperationCanceledException)
                {
                    // CancelCreatingNewVersion has already cleared the flag, so this call restores
                    // the inputs and the finally block skips its reset.
                    ProcessCancellation(newVersionDocuments);
                }
                catch (InputPDFNotValidException)
                {
                    // The dialog is shown through the dispatcher so it runs on the UI thread.
                    // Nothing is shown when Application.Current is null.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.Error_InvalidPDF, true));
                    });
                }
                catch (Exception e)
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // When OCR is enabled in settings and not forced, the OCR suggestion is
                        // shown. For example, Enabled=true with ForceOCR=false gives Error_TryOCR,
                        // while ForceOCR=true gives Error_NoOCRText.
                        windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(ocrSettingsProvider.Settings.Enabled && !ForceOCR ? Properties.Resources.Error_TryOCR : Properties.Resources.Error_NoOCRText, true));
                    });

                    logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $CreateNewVersion", e));
                }
                finally
                {
                    // Acts only while the flag is still set, which means after a false result or a
                    // non-cancellation exception. It re-enables input and swaps in a fresh token
                    // source.
                    if (isImportingAndIndexing is true)
                    {
                        isImportingAndIndexing = false;
                        SetInputFieldStatuses(true);
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = new CancellationTokenSource();
                    }
                }

            }
            catch (Exception e)
            {
                // Catches anything thrown during setup or by the finally block, so the async
                // command task does not end faulted.
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $CreateNewVersion", e));
            }
        }


        /// <summary>
        /// When no build is running, the window is closed. During a build, the cancel command is
        /// disabled and the flag is cleared before Cancel, so CreateNewVersion's finally block
        /// skips its reset.
        /// </summary>
        private void CancelCreatingNewVersion()
        {
            if (isImportingAndIndexing is not true)
            {
                CloseWindow();
            }
            else
            {
                isCanceling = true;
                CancelCommand.NotifyCanExecuteChanged();
                isImportingAndIndexing = false;

                // With throwOnFirstException true, the first exception thrown by a registered
                // token callback propagates out of Cancel right away.
                cancellationTokenSource.Cancel(throwOnFirstException: true);
                logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $CancelCommand action."));


            }
        }

        /// <summary>
        /// Only entries without a DocumentId, meaning those added by ImportDocument, are removed
        /// from the list and from storage by path. Stored entries and null slots are left alone.
        /// Afterwards the inputs and the cancel command are re-enabled.
        /// </summary>
        private void ProcessCancellation(VersionDocument[] versionDocuments)
        {
            try
            {
                foreach (VersionDocument versionDocument in versionDocuments)
                {
                    if (versionDocument != null && versionDocument.DocumentId == null)
                    {
                        VersionDocuments.Remove(versionDocument);
                        documentStorage.RemoveDocument(versionDocument.Path);
                    }
                }
                isImportingAndIndexing = false;
                SetInputFieldStatuses(true);
                isCanceling = false;
                CancelCommand.NotifyCanExecuteChanged();
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Process cancellation error occurred during execution of $ProcessCancellation", ex));
            }
        }

        /// <summary>
        /// Blocks the caller until the async hash lookup completes. Task.Run runs the lookup on a
        /// thread-pool thread. Any failure surfaces from Result as an AggregateException, which
        /// ImportDocument's catch logs.
        /// </summary>
        private string GetEquivalentDocumentFromAppdata(string filePath)
        {
            return Task.Run(async () => await documentStorage.GetDocumentPathByHash(fileHashProvider.GetFileHash(filePath))).Result;
        }
    }
}
