/*
 * Drives the new-project window, where the user picks a required current-year document, an
 * optional previous-year document, a project name and, when the license check enables it, a
 * storage folder, then starts processing. Observable properties back the bindings, and each
 * enabled-flag setter re-queries the matching command's CanExecute, so SetInputFieldStatuses locks
 * or unlocks the whole form at once. StartTickAndTie fills a default name, runs Validate, creates
 * a project and awaits the version builder with a shared CancellationTokenSource, which
 * CancelNewProject signals. Once a run starts, every outcome ends by resetting the form,
 * re-enabling it and closing the window, while OnDocumentProcessed and OnCancel report success or
 * cancellation to the owner.
 */
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Models.Exceptions;
using ObreLix.Models.Settings;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using ObreLix.Services.OCR;
using ObreLix.Utils;
using ObreLix.Views.Dialog;
using Microsoft.Extensions.Options;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using System.Windows;
using ObreLix.ViewModels.Dialog;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.ViewModels
{
    /// <summary>
    /// Inherits SetProperty from ObservableObject, which stores the value and raises
    /// PropertyChanged only when the new value differs from the old one.
    /// </summary>
    public class NewProjectWindowViewModel : ObservableObject
    {
        #region Dependencies

        readonly IWindowService windowService;
        private readonly IDocumentInputValidator documentInputValidator;
        private readonly IOcrProvider ocrSettingsProvider;
        private readonly ILogger logger;
        private readonly IVersionBuilderService versionBuilderService;
        private readonly IProjectService projectService;
        private readonly ILicenseCheckService licenseCheckService;
        private readonly IFileStorageSettings storageSettings;
        /// <summary>
        /// Not readonly because it is replaced at the start of each run and again after each run;
        /// CancelNewProject always cancels whichever instance is current.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private readonly IProjectLockService projectLockService;
        private readonly IValidationService validationService;
        private readonly IFSSMetricLogger metricLogger;
        #endregion Dependencies

        /// <summary>
        /// Snapshot of the options value taken at construction; its SupportedFileTypes filter is
        /// passed to both file dialogs.
        /// </summary>
        private readonly GeneralSettings generalSettings;

        public NewProjectWindowViewModel( IProjectService _projectService,
            IWindowService _windowService, 
            IOcrProvider _ocrSettingsProvider,
            IVersionBuilderService _versionBuilderService,
            IDocumentInputValidator _documentInputValidator,
            ILogger _logger,
            IOptions<GeneralSettings> _generalSettings,
            ILicenseCheckService _licenseCheckService, 
            IFileStorageSettings _storageSettings,
            IProjectLockService _projectLockService,
            IValidationService _validationService, 
            IFSSMetricLogger _metricLogger)
        {
            // Created here so that CancelNewProject has a source to cancel even before any run has
            // started.
            this.cancellationTokenSource = new CancellationTokenSource();
            this.projectService = _projectService;
            this.windowService = _windowService;
            this.ocrSettingsProvider = _ocrSettingsProvider;
            this.OCRCheckboxEnabled = true;
            this.documentInputValidator = _documentInputValidator;
            this.versionBuilderService = _versionBuilderService;
            this.logger = _logger;
            this.generalSettings = _generalSettings.Value;
            this.licenseCheckService = _licenseCheckService;
            this.storageSettings = _storageSettings;
            // Assigned to the field rather than the property, so the setter's validation message
            // is not computed until the user picks a folder or Validate runs.
            projectLocation = storageSettings.ProjectPath;
            projectLockService = _projectLockService;
            this.validationService = _validationService;
            metricLogger = _metricLogger;
        }

        /// <summary>
        /// Read from the license service on every get and never announced through PropertyChanged,
        /// so the view sees the value current when it binds.
        /// </summary>
        public bool ShowSetProjectLocationSection 
        { 
            get
            {
                return licenseCheckService.ConfigureFileLocationEnabled;
            } 
        }

        public Action OnDocumentProcessed { set; get; }

        /// <summary>
        /// Receives true when cancellation interrupted a running StartTickAndTie and false when the
        /// window was cancelled before any processing began.
        /// </summary>
        public Action<bool> OnCancel { set; get; }

        private bool projectNameInputEnabled = true;
        public bool ProjectNameInputEnabled
        {
            get => projectNameInputEnabled;
            set{
                SetProperty(ref projectNameInputEnabled, value);
                }
        }
        private bool currentYearInputEnabled = true;

        public bool CurrentYearInputEnabled
        {
            get => currentYearInputEnabled;
            set { 
                SetProperty(ref currentYearInputEnabled, value);
                // Clear's CanExecute needs both year inputs enabled, so both year setters notify
                // it as well as their own select command.
                SelectCurrentYear.NotifyCanExecuteChanged();
                Clear.NotifyCanExecuteChanged();
            }
        }

        private bool windowOkButtonEnabled = true;

        public bool WindowOkButtonEnabled
        {
            get => windowOkButtonEnabled;
            set
            {
                SetProperty(ref windowOkButtonEnabled, value);
                // Keeps the start command's CanExecute in step with this flag, which is the whole
                // of that command's condition.
                StartTickAndTieCommand.NotifyCanExecuteChanged();
            }
        }

        private bool windowCancelButtonEnabled = true;

        public bool WindowCancelButtonEnabled
        {
            get => windowCancelButtonEnabled;
            set
            {
                SetProperty(ref windowCancelButtonEnabled, value);
                CancelCommand.NotifyCanExecuteChanged();
            }
        }

        private bool previousYearInputEnabled = true;

        public bool PreviousYearInputEnabled
        {
            get => previousYearInputEnabled;
            set
            {
                SetProperty(ref previousYearInputEnabled, value);
                SelectPreviousYear.NotifyCanExecuteChanged();
                Clear.NotifyCanExecuteChanged();
            }
        }

        private bool progressBarVisible;

        public bool ProgressBarVisible
        {
            get => progressBarVisible;
            set => SetProperty(ref progressBarVisible, value);
        }

        public bool OcrCheckboxVisible
        {
            // The OCR checkbox is shown only while the OCR provider's settings are enabled; there
            // is no change notification for this value.
            get => 
                ocrSettingsProvider.Settings.Enabled;
        }

        private bool ocrCheckboxEnabled;

        public bool OCRCheckboxEnabled
        {
            get => ocrCheckboxEnabled;
            set => SetProperty(ref ocrCheckboxEnabled, value);
        }

        private string currentYearValidationMessage;
        private string previousYearValidationMessage;
        private string projectNameValidationMessage;

        public string CurrentYearValidationMessage
        {
            get => currentYearValidationMessage;
            set => SetProperty(ref currentYearValidationMessage, value);
        }
        public string PreviousYearValidationMessage
        {
            get => previousYearValidationMessage;
            set => SetProperty(ref previousYearValidationMessage, value);
        }
        private string projectName = string.Empty;

        public string ProjectName
        {
            get => projectName;
            set => SetProperty(ref projectName, value);
        }

        public string ProjectNameValidationMessage
        {
            get => projectNameValidationMessage;
            set => SetProperty(ref projectNameValidationMessage, value);
        }

        private string projectLocation;
        public string ProjectLocation
        {
            get => projectLocation;
            set
            {
                SetProperty(ref projectLocation, value);
                // The message clears only for a non-empty location the user chose, so
                // ProjectLocationSetByUser must be set before this property, as
                // SetProjectLocationCommand does; a location from settings alone still shows the
                // not-set message.
                ProjectLocationValidationMessage = projectLocation != string.Empty && ProjectLocationSetByUser
                    ? string.Empty
                    : Properties.Resources.NewProjectWindow_ProjectLocationNotSet;
            }
        }

        private bool projectLocationSetByUser;
        
        public bool ProjectLocationSetByUser
        {
            get => projectLocationSetByUser;
            set
            {
                SetProperty(ref projectLocationSetByUser, value);
                // Switches the folder button between its set and change captions, so resetting the
                // flag in ClearWindow also resets the caption.
                SetProjectLocationButtonLabel = value
                    ? Properties.Resources.NewProjectWindow_ChangeProjectLocation_ButtonText
                    : Properties.Resources.NewProjectWindow_SetProjectLocation_ButtonText;
            }
        }

        private string projectLocationValidationMessage;
        public string ProjectLocationValidationMessage
        {
            get => projectLocationValidationMessage;
            set => SetProperty(ref projectLocationValidationMessage, value);
        }

        private string CurrentYearPath;
        private string currentYear = string.Empty;
        public string CurrentYear
        {
            get => currentYear;
            set
            {
                // The selector caption is updated before the value: null or empty shows the select
                // caption, any file name shows the change caption.
                CurrentYearSelector = string.IsNullOrEmpty(value) ? Properties.Resources.NewProjectWindow_SelectDocument : Properties.Resources.NewProjectWindow_ChangeDocument;
                SetProperty(ref currentYear, value);
            }
        }

        private string currentYearSelector = Properties.Resources.NewProjectWindow_SelectDocument;

        public string CurrentYearSelector
        {
            get => currentYearSelector;
            set => SetProperty(ref currentYearSelector, value);
        }

        private string PreviousYearPath;
        private string previousYear = string.Empty;

        public string PreviousYear
        {
            get => previousYear;
            set { 
                PreviousYearSelector = string.IsNullOrEmpty(value) ? Properties.Resources.NewProjectWindow_SelectDocument : Properties.Resources.NewProjectWindow_ChangeDocument;
                SetProperty(ref previousYear, value);
            }
        }

        private string previousYearSelector = Properties.Resources.NewProjectWindow_SelectDocument;

        public string PreviousYearSelector
        {
            get => previousYearSelector;
            set => SetProperty(ref previousYearSelector, value);
        }

        private string windowOKButtonLabel = Properties.Resources.NewProjectWindow_StartTickAndTie;

        public string WindowOKButtonLabel
        {
            get => windowOKButtonLabel;
            set => SetProperty(ref windowOKButtonLabel, value);
        }

        private bool changeProjectLocationEnabled = true;
        public bool ChangeProjectLocationEnabled
        {
            get => changeProjectLocationEnabled;
            set => SetProperty(ref changeProjectLocationEnabled, value);
        }

        private bool forceOCR = false;
        public bool ForceOCR
        {
            get => forceOCR;
            set
            {
                // Logs on every assignment, including one that leaves the value unchanged.
                logger?.Log(new LogEntry(LoggingEventType.Information, "Setting $ForceOCR in $NewProjectWindowViewModel."));
                SetProperty(ref forceOCR, value);
            }
        }

        private bool showCurrentYearValidationMessage = false;
        public bool ShowCurrentYearValidationMessage
        {
            get => showCurrentYearValidationMessage;
            set => SetProperty(ref showCurrentYearValidationMessage, value);
        }

        private bool showPreviousYearValidationMessage = false;
        public bool ShowPreviousYearValidationMessage
        {
            get => showPreviousYearValidationMessage;
            set => SetProperty(ref showPreviousYearValidationMessage, value);
        }

        private RelayCommand selectCurrentYear;
        public RelayCommand SelectCurrentYear
        {
            get
            {
                // Created lazily on first access and reused; its CanExecute follows
                // CurrentYearInputEnabled.
                return selectCurrentYear ?? (selectCurrentYear = new RelayCommand(
                    () =>
                    {
                        CurrentYearPath = this.windowService.SelectFileDialog(".pdf", generalSettings.SupportedFileTypes);
                        // Path.GetFileName returns null for a null path and an empty string for an
                        // empty one, so a dialog that yields no file lands in the else branch with
                        // the no-current-year message.
                        CurrentYear = Path.GetFileName(CurrentYearPath);
                        if (!string.IsNullOrEmpty(CurrentYear))
                        {
                            ShowCurrentYearValidationMessage = false;
                            // An invalid extension only raises the message; SetProjectName still
                            // runs, so a default name can come from a file that Validate will
                            // later reject.
                            if (FilePathHelper.InvalidFileExtension(CurrentYearPath))
                            {
                                ShowCurrentYearValidationMessage = true;
                                CurrentYearValidationMessage = Properties.Resources.NewProjectWindow_Error_InvalidFormat;
                            }
                            SetProjectName();
                        }
                        else
                        {
                            ShowCurrentYearValidationMessage = true;
                            CurrentYearValidationMessage = Properties.Resources.NewProjectWindow_Error_NoCurrentYearAdded;
                        }
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $SelectCurrentYear command."));
                    },
                    () => CurrentYearInputEnabled));
            }
        }

        private void SetProjectName()
        {
            // Fills the name only when it is null or empty, so a name the user typed is kept. For
            // example, an empty name and a chosen file Report2023.pdf in any folder give the name
            // Report2023.
            if (string.IsNullOrEmpty(ProjectName) && !string.IsNullOrEmpty(this.CurrentYearPath))
            {
                ProjectName = Path.GetFileNameWithoutExtension(CurrentYearPath);
            }
        }

        private RelayCommand selectPreviousYear;
        public RelayCommand SelectPreviousYear
        {
            get
            {
                return selectPreviousYear ?? (selectPreviousYear = new RelayCommand(
                    () =>
                    {
                        // The previous-year document is optional, so an empty selection raises no
                        // message here.
                        PreviousYearPath = this.windowService.SelectFileDialog(".pdf", generalSettings.SupportedFileTypes);
                        PreviousYear = Path.GetFileName(PreviousYearPath);
                        ShowPreviousYearValidationMessage = false;
                        // The flag is raised when either chosen document has an invalid extension,
                        // so the previous-year message also reflects the current-year file.
                        if ((!string.IsNullOrEmpty(CurrentYear) && (FilePathHelper.InvalidFileExtension(CurrentYearPath)))
                                || ((!string.IsNullOrEmpty(PreviousYear) && FilePathHelper.InvalidFileExtension(PreviousYearPath))))
                        {
                            ShowPreviousYearValidationMessage = true;
                            PreviousYearValidationMessage = Properties.Resources.NewProjectWindow_Error_InvalidFormat;
                        }
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $SelectPreviousYear command."));
                    },
                    () => PreviousYearInputEnabled));
            }
        }
   
        private RelayCommand<string> clear;
        public RelayCommand<string> Clear
        {
            get
            {
                return clear ?? (clear = new RelayCommand<string>(
                    (string value) =>
                    {
                        // The command parameter is compared with the current-year label resource;
                        // any other value, null included, clears the previous-year document.
                        if (Properties.Resources.Label_CurrentYear == value)
                        {
                            CurrentYear = string.Empty;
                            CurrentYearPath = string.Empty;
                            ShowCurrentYearValidationMessage = false;
                            logger?.Log(new LogEntry(LoggingEventType.Information, "Removing $Label_CurrentYear document in $NewProjectWindowViewModel."));
                            return;
                        }
                        PreviousYear = string.Empty;
                        PreviousYearPath = string.Empty;
                        ShowPreviousYearValidationMessage = false;
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Removing $Label_PreviousYear document in $NewProjectWindowViewModel."));
                    },
                    (value) => CurrentYearInputEnabled && PreviousYearInputEnabled));
            }
        }

        private AsyncRelayCommand<IClosable> startTickAndTieCommand;
        public AsyncRelayCommand<IClosable> StartTickAndTieCommand
        {
            // The async command runs StartTickAndTie; its CanExecute ignores the window argument
            // and depends only on WindowOkButtonEnabled.
            get => 
                startTickAndTieCommand ??
                    (startTickAndTieCommand = new AsyncRelayCommand<IClosable>(
                        StartTickAndTie, 
                        (IClosable window) => WindowOkButtonEnabled));
        }

        private RelayCommand<IClosable> cancelCommand;
        public RelayCommand<IClosable> CancelCommand
        {
            get =>
                cancelCommand ??
                    (cancelCommand = new RelayCommand<IClosable>(
                        CancelNewProject,
                        (IClosable window) => WindowCancelButtonEnabled));
        }

        string setProjectLocationButtonLabel = Properties.Resources.NewProjectWindow_SetProjectLocation_ButtonText;
        public string SetProjectLocationButtonLabel
        {
            get => setProjectLocationButtonLabel;
            set => SetProperty(ref setProjectLocationButtonLabel, value);
        }

        private RelayCommand setProjectLocationCommand;
        public RelayCommand SetProjectLocationCommand
        {
            get =>
                setProjectLocationCommand ??
                    (setProjectLocationCommand = new RelayCommand(
                        () =>
                        {
                            string selectedPath;
                            // ProjectLocationSetByUser is set unless the dialog is cancelled; an
                            // empty selection leaves the current location unchanged.
                            selectedPath = windowService.SelectFolderDialog(out bool isCancelled, false);
                            // An empty or missing selection still marks the location as user-set
                            // when the dialog was not cancelled.
                            if (!isCancelled)
                            {
                                ProjectLocationSetByUser = true;
                            }
                            if (string.IsNullOrEmpty(selectedPath))
                            {
                                return;
                            }
                            // Because the user-set flag is already true at this point, the
                            // ProjectLocation setter clears the not-set message for a non-empty
                            // path.
                            this.ProjectLocation = selectedPath;
                            // The chosen folder is written back to the storage settings only when
                            // the root path is configurable rather than the default one.
                            if (!storageSettings.UseDefaultRootPath)
                            {
                                this.storageSettings.SetRootPath(this.ProjectLocation, true);
                            }
                        },
                        () => ChangeProjectLocationEnabled)
                    );
        }

        /// <summary>
        /// Resets the form for the next use. ProjectName becomes null, which SetProjectName treats
        /// as empty, so the next current-year pick fills it again.
        /// </summary>
        public void ClearWindow()
        {
            ProjectName = null;
            ProjectNameInputEnabled = true;
            // ProjectLocation itself is kept, but with the user-set flag cleared Validate demands
            // a new folder pick whenever the location is configurable.
            ProjectLocationSetByUser = false;
            ProjectNameValidationMessage = string.Empty;
            CurrentYear = string.Empty;
            CurrentYearPath = string.Empty;
            ShowCurrentYearValidationMessage = false;
            PreviousYear = string.Empty;
            PreviousYearPath = string.Empty;
            ShowPreviousYearValidationMessage = false;
            ProjectLocationValidationMessage = string.Empty;
            WindowCancelButtonEnabled = true;
        }

        /// <summary>
        /// Hides the progress bar and re-enables every input, the cancel button included.
        /// </summary>
        public void EnableWindowUI()
        {
            ProgressBarVisible = false;
            SetInputFieldStatuses(true);
        }

        private bool Validate()
        { 
            // The validator returns true for valid input, so its result is negated into the show
            // flag; its message is copied whether or not the input failed.
            ShowCurrentYearValidationMessage = !documentInputValidator.ValidateDocumentInput(
                CurrentYearPath, required: true, out string validationMessage);
            CurrentYearValidationMessage = validationMessage;

            ShowPreviousYearValidationMessage = !documentInputValidator.ValidateDocumentInput(
                PreviousYearPath, required: false, out validationMessage);
            PreviousYearValidationMessage = validationMessage;

            // Location and name checks against the file system apply only when the project
            // location is configurable.
            if (!storageSettings.UseDefaultRootPath)
            {
                ValidateConfigurableProjectLocation();
            }

            // The name is sanitized only when no name error is pending; that message may still
            // hold a value from an earlier Validate, as it is otherwise only set by
            // ValidateConfigurableProjectLocation or cleared by ClearWindow.
            if (string.IsNullOrEmpty(ProjectNameValidationMessage))
            {
                ProjectName = this.validationService.GetSanitizedProjectName(ProjectName);
            }
            // A previous-year error counts only when a previous-year path exists. For example, a
            // valid current-year file, an empty previous-year path and no name or location
            // messages give true, even if the previous-year flag is still raised.
            return !ShowCurrentYearValidationMessage && (string.IsNullOrWhiteSpace(PreviousYearPath) || !ShowPreviousYearValidationMessage)
                && string.IsNullOrWhiteSpace(ProjectNameValidationMessage) && string.IsNullOrWhiteSpace(ProjectLocationValidationMessage);
        }

        private void ValidateConfigurableProjectLocation()
        {
            // Checks run in order and stop at the first failure: folder chosen, folder valid, then
            // the name within that folder, since the name can only be checked against a valid
            // location.
            ProjectLocationValidationMessage = !ProjectLocationSetByUser || string.IsNullOrEmpty(ProjectLocation)
                ? Properties.Resources.NewProjectWindow_ProjectLocationNotSet
                : string.Empty;
            if (ProjectLocationValidationMessage != string.Empty)
                return;
            this.validationService.IsProjectLocationValid(ProjectLocation, out var validationMessage);
            ProjectLocationValidationMessage = validationMessage;
            if (ProjectLocationValidationMessage != string.Empty)
                return;
            this.validationService.IsProjectNameValid(this.ProjectName, this.ProjectLocation, out var nameValidationMessage);
            ProjectNameValidationMessage = nameValidationMessage;
        }

        /// <summary>
        /// The disabled branch leaves the cancel button alone so a running job can still be
        /// cancelled; the enabled branch turns it back on.
        /// </summary>
        private void SetInputFieldStatuses(bool enabled)
        {
            if (!enabled)
            {
                WindowOkButtonEnabled = false;
                CurrentYearInputEnabled = false;
                PreviousYearInputEnabled = false;
                ProjectNameInputEnabled = false;
                OCRCheckboxEnabled = false;
                ChangeProjectLocationEnabled = false;
                WindowOKButtonLabel = Properties.Resources.NewProjectWindow_StartLoading;
            }
            else
            {
                WindowOkButtonEnabled = true;
                WindowCancelButtonEnabled = true;
                CurrentYearInputEnabled = true;
                PreviousYearInputEnabled = true;
                ProjectNameInputEnabled = true;
                OCRCheckboxEnabled = true;
                ChangeProjectLocationEnabled = true;
                WindowOKButtonLabel = Properties.Resources.NewProjectWindow_StartTickAndTie;
            }
        }

        private async Task StartTickAndTie(IClosable window)
        {
            // A default name is filled before validation so that an empty name field is checked
            // and sanitized using the file name.
            SetProjectName();
            if (!Validate())
            {
                // A failed validation returns before the try block, so the window stays open with
                // its messages shown.
                return;
            }
            try
            {
                // Each run gets a fresh source, so a cancellation from an earlier run cannot
                // affect this one.
                this.cancellationTokenSource = new CancellationTokenSource();
                this.cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // The array always has two slots; slot 1 stays null when no previous-year document
                // was chosen.
                VersionDocument[] versionDocuments = new VersionDocument[2];

                versionDocuments[0] = new VersionDocument { Path = CurrentYearPath, Name = Path.GetFileName(CurrentYearPath) };
                if (!string.IsNullOrEmpty(PreviousYearPath))
                {
                    versionDocuments[1] = new VersionDocument { Path = PreviousYearPath, Name = Path.GetFileName(PreviousYearPath) };
                }
                ProgressBarVisible = true;
                // SetInputFieldStatuses(false) does not touch the cancel button, so it is enabled
                // explicitly to allow cancelling during processing.
                WindowCancelButtonEnabled = true;
                SetInputFieldStatuses(false);
                // The project is created before the version; each failure branch below calls
                // ClearCurrentProject to drop it again.
                projectService.CreateProject();
                // The source itself is passed so the builder observes the same token that
                // CancelNewProject cancels; projectName holds the value Validate sanitized.
                var projectCreated = await versionBuilderService.CreateVersion(versionDocuments, ForceOCR, cancellationTokenSource, projectName);
                // A false result skips the callback and the metric but still reaches the finally
                // block, which closes the window.
                if (projectCreated)
                {
                    OnDocumentProcessed?.Invoke();
                    metricLogger.LogNewProject();
                }
            }
            catch (InputPDFNotValidException exception)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Input PDF is not valid.", exception));
                // Dialogs go through the application dispatcher; when Application.Current is null
                // no dialog appears, but the project is still cleared.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.Error_InvalidPDF, true), false);
                });
                projectService.ClearCurrentProject();
            }
            catch (OperationCanceledException exception)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $StartTickAndTie", exception));
                // The project lock is released by the project name before the owner is told, with
                // true, that a running job was cancelled.
                await projectLockService.UnlockProject(ProjectName);
                this.OnCancel?.Invoke(true);
                projectService.ClearCurrentProject();
            }
            catch (Exception exception)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $StartTickAndTie", exception));
                // Distinguishes a location problem from a processing failure: a configurable
                // location that no longer validates shows its own message, anything else shows the
                // OCR-related message.
                if (!storageSettings.UseDefaultRootPath && !this.validationService.IsProjectLocationValid(projectLocation, out var validationMessage))
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(validationMessage, true), false);
                    });
                }
                else
                {
                    this.ShowOcrErrorMessage();
                }
                projectService.ClearCurrentProject();
            }
            finally
            {
                // The finally block runs on success, on every caught error and on cancellation, so
                // the used source is disposed and replaced before the next run.
                cancellationTokenSource.Dispose();
                cancellationTokenSource = new CancellationTokenSource();
                ClearWindow();
                EnableWindowUI();
                // Closing goes through the window service with this view model, after the form has
                // been reset and re-enabled.
                windowService.Close(this);
            }
        }

        private void ShowOcrErrorMessage()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                windowService.ShowDialogWindow<MessageBoxWindow>(
                    new MessageBoxWindowViewModel(
                        (ocrSettingsProvider.Settings.Enabled && !ForceOCR) ? Properties.Resources.Error_TryOCR : Properties.Resources.Error_NoOCRText,
                        true), false);
            });
        }

        private void CancelNewProject(IClosable window)
        {
            // Cancel(true) passes throwOnFirstException, so an exception thrown by a registered
            // callback propagates out of this call at once.
            this.cancellationTokenSource.Cancel(true);
            // Disabling the cancel button also makes CancelCommand non-executable, through the
            // setter's notification, until the form is re-enabled.
            this.WindowCancelButtonEnabled = false;
            // The progress bar is visible only while a run is active; in that case the run's
            // cancellation catch and finally block reset and close the window.
            if (!ProgressBarVisible)
            {
                ClearWindow();
                EnableWindowUI();
                // False tells the owner the window was cancelled before any processing had
                // started.
                OnCancel?.Invoke(false);
                windowService.Close(this);
            }
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $CancelNewProject command."));
        }
    }
}
