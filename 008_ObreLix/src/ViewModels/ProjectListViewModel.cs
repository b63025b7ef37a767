/*
 * Holds the start page's list of saved projects. SetProjectList turns each stored metadata record
 * into a ProjectItemViewModel whose export, rename, delete and open callbacks point back to this
 * class. It exposes the list newest-first through a collection view that KeyDownHandler filters by
 * SearchText. The collection and the view are kept in step by hand: each change to
 * ProjectItemsCollection is followed by a Refresh of the view. ImportProject overrides the base
 * flow to extract an archive, give the project a new id when an import folder for its id already
 * exists, move the files into the id-named folder, then add the item and open it.
 */
using ObreLix.ViewModels.Dialog;
using ObreLix.Interfaces;
using ObreLix.MainWindow.Services;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Services.Logging;
using ObreLix.Views.Dialog;

namespace ObreLix.ViewModels;

public class ProjectListViewModel : StartPageViewModel
{
    /// <summary>
    /// Backing store of the items. SetProjectList replaces it as a whole; import and delete add to
    /// it and remove from it in place.
    /// </summary>
    private ObservableCollection<ProjectItemViewModel> projectItemsCollection;
    /// <summary>
    /// View bound by the list. It is built over a sorted sequence of the collection rather than the
    /// collection itself, so it is refreshed after each change to the items.
    /// </summary>
    private ICollectionView projectItemsCollectionView;
    private string searchText;
    private ICommand keyDownHandler;

    public ObservableCollection<ProjectItemViewModel> ProjectItemsCollection
    {
        get => projectItemsCollection;
        set => SetProperty(ref projectItemsCollection, value);
    }

    public ICollectionView ProjectItemsCollectionView
    {
        get => projectItemsCollectionView;
        set => SetProperty(ref projectItemsCollectionView, value);
    }

    /// <summary>
    /// Only forwards the services to StartPageViewModel, which holds them in protected fields used
    /// throughout this class.
    /// </summary>
    public ProjectListViewModel(
        IMainWindowNavigation windowNavigation,
        IThumbnailService _thumbnailService,
        IProjectService _projectService,
        IZipService _zipService,
        IWindowService _windowService,
        ILogger _logger,
        IFileStorageSettings _storageSettings,
        IProjectLockService _projectLockService)
        : base(windowNavigation, _thumbnailService, _projectService, _zipService, _windowService, _logger, _storageSettings, _projectLockService)
    {
    }

    public string SearchText
    {
        get => searchText;
        set => SetProperty(ref searchText, value);
    }

    public void ExportProject(ProjectItemViewModel projectItem)
    {
        // Each character not allowed in a file name splits the name, and the pieces are joined
        // with '&', so 'Q1/Q2' becomes 'Q1&Q2'. The result is only the suggested name in the save
        // dialog; sourcePath is unchanged.
        var sanitizedProjectName = string.Join("&", projectItem.Name.Split(Path.GetInvalidFileNameChars()));
        ExportProject(projectItem.Path, sanitizedProjectName);
    }

    /// <summary>
    /// Callback form given to each item; the dialog itself works on the id.
    /// </summary>
    public void RenameProject(ProjectItemViewModel projectItem)
    {
        RenameProject(projectItem.Id);
    }

    private void RenameProject(string id)
    {
        var viewModel = new RenameProjectDialogViewModel(id, windowService, projectService, logger);
        // The dialog starts from the item's current name; a blank or missing name leaves the
        // dialog's default in place.
        var currentProjectName = ProjectItemsCollection.FirstOrDefault(i => string.Equals(i.Id, id))?.Name;
        if (!string.IsNullOrWhiteSpace(currentProjectName))
        {
            viewModel.NewName = string.Copy(currentProjectName);
        }

        windowService.Show<RenameProjectDialog>(viewModel);
        // NewName is read back after Show returns. A blank or unchanged name leaves the list item
        // as it is.
        if (!string.IsNullOrWhiteSpace(viewModel.NewName) && !string.Equals(currentProjectName, viewModel.NewName))
        {
            ProjectItemsCollection.First(i => string.Equals(i.Id, id)).Name = viewModel.NewName;
        }
    }

    public void DeleteProject(ProjectItemViewModel projectItem)
    {
        // The stored project is removed before the item. When the last item goes, navigation
        // returns to the start page, because the list would be empty.
        projectService.RemoveProject(projectItem.Id);

        ProjectItemsCollection.Remove(projectItem);
        ProjectItemsCollectionView.Refresh();
        if (ProjectItemsCollection.Count == 0)
        {
            windowNavigation.OpenStartPage();
        }
    }

    public void SetProjectList(List<ObreLix.Models.DataStorage.ProjectMetadata>? projectMetadata)
    {
        // A new collection is assigned instead of clearing the old one, so SetProperty raises a
        // change for bindings.
        ProjectItemsCollection = new ObservableCollection<ProjectItemViewModel>();
        foreach (var metadata in projectMetadata)
        {
            ProjectItemsCollection.Add(MetadataToItem(metadata));
        }

        // Sorted by Updated descending. MetadataToItem substitutes Created when Updated is unset,
        // so a project never updated sorts by its creation time.
        ProjectItemsCollectionView = CollectionViewSource.GetDefaultView(ProjectItemsCollection.OrderByDescending(s => s.Updated));
    }

    /// <summary>
    /// Created once on first access. Each invocation installs a new filter built on the current
    /// SearchText and refreshes the view, so the list filters on key press, not on each SearchText
    /// change. For example, 'tax' keeps 'Tax Review' because the match ignores case.
    /// </summary>
    public ICommand KeyDownHandler => keyDownHandler ??= new RelayCommand(() =>
    {
        // An empty or untouched (null) search keeps every item. Otherwise items with a null name are
        // filtered out because a null compare is not >= 0.
        ProjectItemsCollectionView.Filter = obj => string.IsNullOrEmpty(SearchText) || ((ProjectItemViewModel)obj).Name?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
        ProjectItemsCollectionView.Refresh();
    });

    /// <summary>
    /// Runs select, extract, load metadata, resolve an id clash, rename the folder, rewrite paths,
    /// then add and open. Unlike the base version, there is no lock check and no use of the storage
    /// root setting. Each early exit and the catch call EnableInteractions. Failures after
    /// extraction delete the extracted folder.
    /// </summary>
    protected override async Task ImportProject()
    {
        if (!TrySelectFile(out string sourcePath))
        {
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
            if (!TryLoadProjectMetadata(destinationPath, out var projectMetadata))
            {
                OnImportError(destinationPath);
                EnableInteractions();
                return;
            }

            var documentsMetadataCollection = await projectService.GetDocumentMetadataCollectionByPath(destinationPath);

            // Must run before RenameFolder, because a changed id also changes the folder name the
            // files are moved into.
            UpdateDataIfProjectExisting(projectMetadata, documentsMetadataCollection, destinationPath);

            // Returns the renamed folder's path, which UpdateProjectFilesAsync uses to rewrite the
            // thumbnail and document paths.
            var newDestinationPath = await zipService.RenameFolder(destinationPath, projectMetadata.Id, false, false);

            await UpdateProjectFilesAsync(projectMetadata, documentsMetadataCollection, newDestinationPath);

            windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.ImportProject_Success, true));

            // The new item is appended and the view refreshed before the project is opened.
            ProjectItemsCollection.Add(MetadataToItem(projectMetadata));
            ProjectItemsCollectionView.Refresh();
            OpenExistingProject(projectMetadata.Id);
        }
        catch (Exception ex)
        {
            OnImportError(destinationPath); 
            EnableInteractions();
            logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $ImportProject", ex));
        }
    }

    /// <summary>
    /// When an import folder for this id already exists, the project gets a new GUID and the
    /// document collection is pointed at it, so the import ends up under a separate id. The
    /// thumbnail file is then renamed to '&lt;new id&gt;.bmp', the same name
    /// UpdateProjectFilesAsync writes into the metadata. A missing thumbnail is left missing.
    /// </summary>
    private void UpdateDataIfProjectExisting(
        ObreLix.Models.DataStorage.ProjectMetadata projectMetadata,
        DocumentsMetadataCollection documentsMetadataCollection,
        string destinationPath)
    {
        if (!zipService.IsImportDirectoryExisting(projectMetadata.Id))
        {
            return;
        }

        projectMetadata.Id = Guid.NewGuid().ToString();
        documentsMetadataCollection.ProjectId = projectMetadata.Id;
        // Only the file name of the stored thumbnail path is kept; the file is looked for in the
        // extracted folder.
        var oldThumbnailFilePath = Path.Combine(destinationPath, Path.GetFileName(projectMetadata.ThumbnailPath));
        if (!File.Exists(oldThumbnailFilePath))
        {
            return;
        }

        var updatedThumbnailFilePath = Path.Combine(destinationPath, $"{projectMetadata.Id}.bmp");
        File.Move(oldThumbnailFilePath, updatedThumbnailFilePath);
    }

    private void ExportProject(string sourcePath, string projectName)
    {
        windowService.TrySelectSavePath(projectName, ".dsfss", "IxdeLia pribevio files (.dsfss)|*.dsfss", out string filePath);
        // An empty path is treated as a cancelled save dialog: nothing is exported and no message
        // appears.
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }

        // Stays false if ExportToZip throws, so a single message box reports either success or the
        // general error.
        bool exportSucceeded = false;
        try
        {
            exportSucceeded = zipService.ExportToZip(sourcePath, filePath);
        }
        catch (Exception ex)
        {
            logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of ExportProject", ex));
        }

        var messageText = exportSucceeded ? Properties.Resources.ExportProject_Success : Properties.Resources.ImportExportProject_Error_General;
        windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(messageText, true));
    }

    /// <summary>
    /// Updated falls back to Created when it holds the default DateTime.MinValue. Path and
    /// thumbnail come from the services, and the four callbacks route item actions back to this
    /// view model.
    /// </summary>
    private ProjectItemViewModel MetadataToItem(ObreLix.Models.DataStorage.ProjectMetadata projectMetadata)
    {
        var updated = projectMetadata.Updated;
        if (updated == DateTime.MinValue)
        {
            updated = projectMetadata.Created;
        }

        var path = projectService.GetPathToProject(projectMetadata.Id);
        var thumbnail = thumbnailService.GetPdfThumbnail(projectMetadata.ThumbnailPath);

        return new ProjectItemViewModel
        {
            Id = projectMetadata.Id,
            Name = projectMetadata.Name,
            Created = projectMetadata.Created,
            Updated = updated,
            Path = path,
            Thumbnail = thumbnail,
            OnExport = ExportProject,
            OnRename = RenameProject,
            OnDelete = DeleteProject,
            OnOpenExistingProject = OpenExistingProject,
        };
    }
}
