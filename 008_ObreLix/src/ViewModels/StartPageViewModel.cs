/*
 * Base view model for the start page. It holds the services shared with ProjectListViewModel, the
 * commands for a new project, import and the help link, and the enable switches that guard those
 * commands. Import selects an archive, checks a lock when a custom storage root is used, and
 * extracts the archive to a folder. It then loads the metadata, renames the folder to the project
 * id, rewrites and saves paths, and opens the project. Failures after extraction delete the
 * extracted folder and show one error message. The custom root setting also changes the import
 * button text and the rename flags.
 */
using ObreLix.ViewModels.Dialog;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ObreLix.Interfaces;
using ObreLix.MainWindow.Services;
using System.Windows;
using System.Windows.Input;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using ObreLix.Views.Dialog;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreLix.ViewModels;

public class StartPageViewModel : ObservableObject
{
    protected readonly ILogger logger;
    protected readonly IWindowService windowService;
    protected readonly IZipService zipService;
    protected readonly IProjectService projectService;
    protected readonly IThumbnailService thumbnailService;
    protected readonly IMainWindowNavigation windowNavigation;
    protected readonly IFileStorageSettings storageSettings;
    protected readonly IProjectLockService projectLockService;
    /// <summary>
    /// Created with the view model and exposed read-only through HelpViewModel.
    /// </summary>
    private readonly HelpPopupViewModel helpViewModel = new();
    private bool isDisabled;
    private ICommand goToKnowledgeBase;
    private RelayCommand openNewProjectCommand;
    private IAsyncRelayCommand importProjectCommand;

    /// <summary>
    /// A plain auto-property with no change notification, false until EnableInteractions runs.
    /// OpenNewProjectCommand learns of changes only through NotifyCanExecuteChanged.
    /// </summary>
    public bool OpenNewProjectEnabled { get; set; }

    /// <summary>
    /// Same pattern as OpenNewProjectEnabled, read by ImportProjectCommand's CanExecute.
    /// </summary>
    public bool ImportProjectEnabled { get; set; }

    /// <summary>
    /// True only when a custom storage root is configured.
    /// </summary>
    public bool ConfigureFileLocationEnabled => !storageSettings.UseDefaultRootPath;

    public string ImportProjectButtonText
    {
        get
        {
            // With a custom root, the button reads as opening a project rather than importing one.
            if (!storageSettings.UseDefaultRootPath)
            {
                return Properties.Resources.StartPage_OpenProjectButton;
            }

            return Properties.Resources.StartPage_ImportButton;
        }
    }

    public virtual bool ShowLogoutButton { get; set; }

    public HelpPopupViewModel HelpViewModel => helpViewModel;

    public bool IsDisabled
    {
        get => isDisabled;
        set => SetProperty(ref isDisabled, value);
    }

    public virtual IAsyncRelayCommand LogoutCommand { get; set; }

    /// <summary>
    /// Built on first access. It opens the help link through the shell, and a failure is logged
    /// instead of reaching the UI.
    /// </summary>
    public ICommand GoToKnowledgeBase
    {
        get
        {
            if (goToKnowledgeBase == null)
            {
                goToKnowledgeBase = new RelayCommand(() =>
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(Properties.Resources.StartPage_KnowledgeBaseLink) { UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Error, "Unhandled exception occurred in GoToKnowledgeBase", ex));
                    }
                });
            }

            return goToKnowledgeBase;
        }
    }

    public RelayCommand OpenNewProjectCommand => openNewProjectCommand ??= new RelayCommand(OpenNewProject, () =>
    {
        return OpenNewProjectEnabled;
    });

    public IAsyncRelayCommand ImportProjectCommand => importProjectCommand ??= new AsyncRelayCommand(ImportProject, () =>
    {
        return ImportProjectEnabled;
    });

    public StartPageViewModel(
        IMainWindowNavigation _windowNavigation,
        IThumbnailService _thumbnailService,
        IProjectService _projectService,
        IZipService _zipService,
        IWindowService _windowService,
        ILogger _logger,
        IFileStorageSettings _storageSettings,
        IProjectLockService _projectLockService)
    {
        windowNavigation = _windowNavigation;
        thumbnailService = _thumbnailService;
        projectService = _projectService;
        zipService = _zipService;
        windowService = _windowService;
        logger = _logger;
        storageSettings = _storageSettings;
        projectLockService = _projectLockService;
    }

    /// <summary>
    /// The flags are set before NotifyCanExecuteChanged, so the re-queried CanExecute sees the new
    /// values.
    /// </summary>
    public void EnableInteractions()
    {
        IsDisabled = false;
        ImportProjectEnabled = true;
        OpenNewProjectEnabled = true;
        OpenNewProjectCommand.NotifyCanExecuteChanged();
        ImportProjectCommand.NotifyCanExecuteChanged();
    }

    public void DisableInteractions()
    {
        IsDisabled = true;
        ImportProjectEnabled = false;
        OpenNewProjectEnabled = false;
        OpenNewProjectCommand.NotifyCanExecuteChanged();
        ImportProjectCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Interactions stay disabled until OpenNewProjectWindow returns.
    /// </summary>
    private void OpenNewProject()
    {
        DisableInteractions();
        windowNavigation.OpenNewProjectWindow();
        EnableInteractions();
    }

    /// <summary>
    /// Leaves interactions disabled; no matching EnableInteractions call is made here.
    /// </summary>
    protected void OpenExistingProject(string projectId)
    {
        DisableInteractions();
        windowNavigation.OpenExistingProject(projectId, false);
    }

    /// <summary>
    /// Disables interactions first. Each early return re-enables them, and the finally re-enables
    /// them after both success and failure.
    /// </summary>
    protected virtual async Task ImportProject()
    {
        DisableInteractions();
        if (!TrySelectFile(out string sourcePath))
        {
            EnableInteractions();
            return;
        }

        // Applies only with a custom root. A locked project stops the import before anything is
        // extracted.
        if (CheckProjectLock(sourcePath))
        {
            logger.Log(new LogEntry(LoggingEventType.Debug, "Project Locked"));
            EnableInteractions();
            return;
        }

        if (!TryExtractData(sourcePath, out string destinationPath))
        {
            EnableInteractions();
            return;
        }

        try
        {
            logger.Log(new LogEntry(LoggingEventType.Debug, "Loading Project"));
            if (!TryLoadProjectMetadata(destinationPath, out var projectMetadata))
            {
                OnImportError(destinationPath);
                EnableInteractions();
                return;
            }

            var documentsMetadataCollection = await projectService.GetDocumentMetadataCollectionByPath(destinationPath);
            // The folder is renamed to the project id. The third argument is true only for a
            // custom storage root.
            var newDestinationPath = await zipService.RenameFolder(destinationPath, projectMetadata.Id, !storageSettings.UseDefaultRootPath, true);

            await UpdateProjectFilesAsync(projectMetadata, documentsMetadataCollection, newDestinationPath);
            // With the default root, a success message is shown. With a custom root, the archive's
            // file name is kept as SaveAsFileName instead.
            if (storageSettings.UseDefaultRootPath)
                windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.ImportProject_Success, true));

            if (!storageSettings.UseDefaultRootPath)
                projectService.SaveAsFileName = Path.GetFileName(sourcePath);

            OpenExistingProject(projectMetadata.Id);
        }
        catch (Exception ex)
        {
            OnImportError(destinationPath);
            logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $ImportProject", ex));
        }
        finally
        {
            // Runs on every path through the try, including after OpenExistingProject has disabled
            // interactions.
            EnableInteractions();
        }
    }

    /// <summary>
    /// With a custom root, the root is switched to the archive's folder, and the lock is checked by
    /// the archive name without extension; 'Budget.dsfss' checks 'Budget'. projectLocked is set
    /// inside the dispatcher callback, and Invoke waits for it. Without a current Application, the
    /// callback never runs and false is returned.
    /// </summary>
    private bool CheckProjectLock(string sourcePath)
    {
        bool projectLocked = false;
        if (!storageSettings.UseDefaultRootPath)
        {
            storageSettings.SetRootPath(Path.GetDirectoryName(sourcePath), true);
            if (projectLockService.IsProjectLocked(Path.GetFileNameWithoutExtension(sourcePath)))
            {
                Application.Current?.Dispatcher.Invoke((Action)(() =>
                {
                    windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.ProjectLockMessage, true));
                    projectLocked = true;
                }));
                return projectLocked;
            }
        }
        return projectLocked;
    }

    /// <summary>
    /// Points the paths into newPath. The thumbnail becomes '&lt;id&gt;.bmp' there. Each document
    /// keeps its file name but changes folder, so 'old\a.pdf' becomes '&lt;newPath&gt;\a.pdf'.
    /// Document metadata is saved before project metadata.
    /// </summary>
    protected async Task UpdateProjectFilesAsync(ObreLix.Models.DataStorage.ProjectMetadata projectMetadata, DocumentsMetadataCollection documentsMetadataCollection, string newPath)
    {
        projectMetadata.ThumbnailPath = Path.Combine(newPath, $"{projectMetadata.Id}.bmp");
        foreach (var document in documentsMetadataCollection.DocumentsMetadata)
        {
            document.DocumentPath = Path.Combine(newPath, Path.GetFileName(document.DocumentPath));
        }

        await projectService.UpdateDocumentMetadataCollection(documentsMetadataCollection);
        await projectService.SaveProjectMetadata(projectMetadata);
    }

    protected bool TryLoadProjectMetadata(string pathToProjectFolder, out ObreLix.Models.DataStorage.ProjectMetadata projectMetadata)
    {
        // A null result from the metadata check means the folder is not a project.
        projectMetadata = projectService.CheckMetadataFilesAndGetProjectMetadata(pathToProjectFolder);
        return projectMetadata != null;
    }

    protected bool TrySelectFile(out string filePath)
    {
        // A null, empty or whitespace result counts as a cancelled dialog.
        filePath = windowService.SelectFileDialog(".dsfss", "IxdeLia pribevio files (.dsfss)|*.dsfss");
        return !string.IsNullOrWhiteSpace(filePath);
    }

    protected bool TryExtractData(string sourcePath, out string destinationPath)
    {
        destinationPath = string.Empty;

        try
        {
            // Existing project data files are cleared before extraction. The trimmed archive name
            // without extension names the folder. On failure, destinationPath stays empty and only
            // the error message is shown.
            projectService.ClearProjectDataFiles(null);
            var fileName = Path.GetFileNameWithoutExtension(sourcePath).Trim();
            destinationPath = zipService.ImportFromZip(sourcePath, fileName);
            return true;
        }
        catch (Exception ex)
        {
            logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $ImportProject", ex));
            OnImportError();
        }

        return false;
    }

    /// <summary>
    /// The extracted folder is removed with its content.
    /// </summary>
    protected void OnImportError(string destinationPath)
    {
        // A folder that does not exist is skipped; the error message is shown either way.
        if (Directory.Exists(destinationPath))
        {
            Directory.Delete(destinationPath, true);
        }

        OnImportError();
    }

    /// <summary>
    /// The one message shown for a failed extraction or metadata load.
    /// </summary>
    private void OnImportError()
    {
        windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.ImportProject_Error_NotPribevioProjectFolder, true));
    }
}
