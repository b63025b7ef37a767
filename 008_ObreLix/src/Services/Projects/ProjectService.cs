/*
 * Keeps one open project in memory along with a cached list of every project's metadata, and
 * persists both through the data storage. In the default storage location, saving means writing
 * files into the storage. In a custom location, each save also packs the project folder into a
 * package file under ProjectPath. A project becomes current through CreateProject followed by
 * InitProject, or through LoadProjectAsync; either path starts a one-shot timer whose handler
 * saves the active version and re-arms the timer. The explicit saves (SaveProjectFilesToDiskAsync
 * and SaveAndCloseActiveProject) stop that timer and share one single-slot semaphore with it, so
 * only one of them writes at a time.
 */
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Models.Exceptions;
using ObreLix.Models.Settings;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using ObreLix.Utils;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ITimer = ObreLix.Utils.ITimer;

namespace ObreLix.Services.Projects
{
    public class ProjectService : IProjectService
    {
        /// <summary>
        /// Set up with AutoReset false, so it fires once per start; the elapsed handler restarts it
        /// when it finishes, which makes the interval count from the end of each autosave.
        /// </summary>
        private readonly ITimer versionSavingCheckTimer;
        private readonly IDocumentStorage documentStorage;
        private readonly IPribevioDataStorage pribevioDataStorage;
        private readonly IVersionServiceFactory versionServiceFactory;
        /// <summary>
        /// Cache of project metadata read from storage. ReloadProjectsAsync empties the old list
        /// and then replaces it, so a list handed out earlier by GetAllProjectsMetadata ends up
        /// empty and untracked.
        /// </summary>
        private List<ProjectMetadata> projectsMetadata;
        /// <summary>
        /// Null while no project is open. InitProject and SaveProjectFilesToDiskAsync read it
        /// without a check, so they require an open project.
        /// </summary>
        private Project currentProject;
        private readonly ILogger logger;
        private readonly IZipService zipService;
        private readonly IFileStorageSettings storageSettings;
        private readonly IProjectLockService projectLockService;
        private readonly IWindowService windowService;
        /// <summary>
        /// Set after a failed background package export has shown its dialog once. Only
        /// ClearCurrentProject resets it, so further failures are only logged until then.
        /// </summary>
        private bool suppressSavingError;

        public IDocumentStorage DocumentStorage => documentStorage;

        /// <summary>
        /// Null when no project is open.
        /// </summary>
        public IVersionService VersionService => currentProject?.VersionService;

        /// <summary>
        /// When non-empty, this name is used for the package file instead of the project name plus
        /// ".dsfss". InitProject resets it to empty.
        /// </summary>
        public string SaveAsFileName { get; set; }

        /// <summary>
        /// Single-slot lock shared by autosave and the explicit saves. The timer handler tries it
        /// with zero wait and skips that round if it is held; the explicit saves wait for it.
        /// </summary>
        private readonly SemaphoreSlim saveSemaphore = new SemaphoreSlim(1, 1);
        public ProjectService(IPribevioDataStorage _pribevioDataStorage, IDocumentStorage _documentStorage, IVersionServiceFactory _versionServiceFactory, ITimer _timer, ILogger _logger, IOptions<GeneralSettings> _generalSettings, IZipService _zipService, IFileStorageSettings _storageSettings, IProjectLockService _projectLockService, IWindowService _windowService)
        {
            documentStorage = _documentStorage;
            versionServiceFactory = _versionServiceFactory;
            logger = _logger;
            pribevioDataStorage = _pribevioDataStorage;
            projectsMetadata = new List<ProjectMetadata>();
            versionSavingCheckTimer = _timer;
            currentProject = null;
            zipService = _zipService;
            storageSettings = _storageSettings;
            projectLockService = _projectLockService;
            windowService = _windowService;

            // Wires the Elapsed handler once and leaves the timer disabled; only InitProject or a
            // successful LoadProjectAsync starts it.
            SetupVersionSavingCheckTimer(_generalSettings.Value.AutosavingInterval);
        }

        /// <summary>
        /// Makes a fresh id, a version service for it and the current project. Nothing is persisted
        /// until InitProject is called with the same id.
        /// </summary>
        public void CreateProject()
        {
            var id = Guid.NewGuid().ToString();
            var versionService = versionServiceFactory.CreateVersionService(id);
            documentStorage.SelectProject(id);
            var project = new Project(versionService, documentStorage)
            {
                Created = DateTime.Now,
                Updated = DateTime.Now,
                Id = id,
            };

            currentProject = project;
        }

        /// <summary>
        /// Requires the project from CreateProject to be current; otherwise the id check
        /// dereferences null. It writes the new project to storage, adds it to the cache, packs it
        /// and starts autosave.
        /// </summary>
        public async Task InitProject(string projectId, string projectName)
        {
            if (projectId != currentProject.Id)
            {
                throw new InvalidOperationException("projectId must match the current project id");
            }

            SaveAsFileName = string.Empty;
            currentProject.Name = projectName;

            var filesMetadata = new ProjectMetadata()
            {
                Created = currentProject.Created,
                Updated = currentProject.Updated,
                Id = currentProject.Id,
                Name = projectName
            };

            var documentsMetadataCollection = new DocumentsMetadataCollection()
            {
                ProjectId = currentProject.Id,
            };

            // The project starts with an empty documents metadata collection tied to its id.
            await pribevioDataStorage.CreateProjectAsync(filesMetadata, documentsMetadataCollection);
            projectsMetadata.Add(filesMetadata);
            // With removeTempFolder false this only exports and locks in a custom location, and
            // does nothing in the default one.
            await SaveProjectAsZip(currentProject.Id, currentProject.Name);
            StartAutoSave();

        }

        /// <summary>
        /// Rewrites the whole project (metadata, every document, every version), then packs it with
        /// removeTempFolder true, which also unlocks the project and deletes its working folders.
        /// The autosave timer is stopped here and not restarted. Failures are logged as fatal and
        /// rethrown.
        /// </summary>
        public async Task SaveProjectFilesToDiskAsync()
        {
            if (versionSavingCheckTimer != null)
            {
                logger.Log(new LogEntry(LoggingEventType.Debug, "ProjectService Stops auto-saving timer", null));

                StopAutoSave();
            }

            // Copies the project's fields before the lock is taken; the copy is what gets written.
            var filesMetadata = new ProjectMetadata()
            {
                Created = currentProject.Created,
                Updated = currentProject.Updated,
                Id = currentProject.Id,
                Name = currentProject.Name
            };

            // Waits for any autosave or other save in progress, so the release below always pairs
            // with this wait.
            await saveSemaphore.WaitAsync();

            var documentsMetadataCollection = new DocumentsMetadataCollection()
            {
                ProjectId = currentProject.Id,
            };

            try
            {
                await pribevioDataStorage.CreateProjectAsync(filesMetadata, documentsMetadataCollection);

                foreach (var document in documentStorage.Documents)
                {
                    // Each document is written into the project's folder under its own FileName.
                    var path = Path.Combine(GetPathToProject(currentProject.Id), document.FileName);
                    await pribevioDataStorage.SaveIndexedDocumentToPathAsync(document, path, currentProject.Id);
                }

                foreach (var version in VersionService.GetAllVersions())
                {
                    await pribevioDataStorage.SaveVersionAsync(currentProject.Id, version.ToVersion());
                    // The version timestamp uses four-digit year, month, day, a literal T, then
                    // hour, minute and second, with no separators.
                    await pribevioDataStorage.UpdateProjectMetadata(currentProject.Id, version.CreatedAt.ToString("yyyyMMddTHHmmss"), true);
                }
                // removeTempFolder true routes through the progress window, so an export failure
                // surfaces as FailedSavingToLocationException.
                await SaveProjectAsZip(currentProject.Id, filesMetadata.Name, true);
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Fatal, "ProjectService was not able to save the project, data could be lost", ex));
                throw;
            }
            finally
            {
                saveSemaphore.Release();
            }
        }

        public Project GetCurrentProject() => currentProject;
        /// <summary>
        /// Also re-arms the one-time saving-error dialog. It does not stop the autosave timer.
        /// </summary>
        public void ClearCurrentProject()
        {
            currentProject = null;
            suppressSavingError = false;
        }
        /// <summary>
        /// Returns false and leaves no current project when the id is not found, even after a
        /// reload. In that case autosave is not started.
        /// </summary>
        public async Task<bool> LoadProjectAsync(string projectId)
        {
            currentProject = null;

            // Read metadata from disk when it was not read yet
            if (projectsMetadata.Count() == 0 || !projectsMetadata.Any(p => p.Id == projectId))
            {
                // Reloads only on a cache miss, so an id already cached is served without touching
                // storage.
                await ReloadProjectsAsync();
            }

            // Search project profiles by project profile id
            var selectedProjectProfile = projectsMetadata.FirstOrDefault(p => p.Id == projectId);
            if (selectedProjectProfile != null)
            {
                // The version service is filled from the version file names stored in the
                // metadata.
                currentProject = await ProjectFromProjectMetadata(selectedProjectProfile);
            }

            // For a custom storage location the document storage is not filled from disk, so the
            // documents of each loaded version are added to it here. The casts to PRIBEVIODocument
            // throw if a version holds another document type.
            if (!storageSettings.UseDefaultRootPath && currentProject != null)
            {
                foreach (var version in currentProject.VersionService.GetAllVersions())
                {
                    documentStorage.SelectProject(currentProject.Id);
                    documentStorage.AddDocument((PRIBEVIODocument)version.CurrentYearDocument);
                    if (version.PreviousYearDocument != null)
                    {
                        documentStorage.AddDocument((PRIBEVIODocument)version.PreviousYearDocument);
                    }
                }
            }

            if (currentProject == null)
            {
                return false;
            }

            StartAutoSave();

            return true;
        }

        /// <summary>
        /// Clears the current list before replacing it; the new list comes straight from storage.
        /// </summary>
        public async Task ReloadProjectsAsync()
        {
            projectsMetadata.Clear();
            projectsMetadata = await pribevioDataStorage.GetProjectsMetadataAsync();
        }

        /// <summary>
        /// Renames in storage first, then ensures the cache is loaded. If the id is not cached
        /// afterwards, Find returns null and setting the name throws NullReferenceException.
        /// </summary>
        public async Task RenameProject(string projectId, string newName)
        {
            await pribevioDataStorage.RenameProjectAsync(projectId, newName);
            // Reloads only when the cache is empty, so a non-empty cache without this id is not
            // refreshed.
            await ReloadProjectMetadata();
            var selectProfileMetadata = projectsMetadata.Find(e => e.Id == projectId);
            selectProfileMetadata.Name = newName;
        }

        /// <summary>
        /// Failures raised inside the try block are logged as errors and not rethrown.
        /// </summary>
        public void RemoveProject(string projectId)
        {
            try
            {
                pribevioDataStorage.RemoveProjectAsync(projectId);
                var removedProject = projectsMetadata.Find(e => e.Id == projectId);
                // When the id is not cached, removedProject is null and Remove simply returns
                // false.
                projectsMetadata.Remove(removedProject);

                // The project must be selected first, because RemoveCurrentProject acts on the
                // selected one.
                documentStorage.SelectProject(projectId);
                documentStorage.RemoveCurrentProject();
                if (removedProject != null)
                {
                    // The package is named after the removed project, which need not be the open one.
                    string projectFilePath = Path.Combine(storageSettings.ProjectPath, removedProject.Name + ".dsfss");

                    // A package file exists only for a custom location, so only that case deletes
                    // one.
                    if (!storageSettings.UseDefaultRootPath && File.Exists(projectFilePath))
                        File.Delete(projectFilePath);
                }
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "ProjectService was not able to remove all project data.", ex));
            }
        }

        /// <summary>
        /// The cached entry must exist for the id; otherwise assigning the thumbnail path throws
        /// NullReferenceException.
        /// </summary>
        public async Task UpdateProjectThumbnail(string projectId, Image projectThumbnail)
        {
            string thumbnailPath = await pribevioDataStorage.UpdateProjectThumbnailAsync(projectId, projectThumbnail);
            var projectMetaData = projectsMetadata.Find(i => string.Equals(i.Id, projectId));
            projectMetaData.ThumbnailPath = thumbnailPath;
        }

        public string GetPathToProject(string projectId)
        {
            return pribevioDataStorage.GetPathToProject(projectId);
        }

        public ProjectMetadata CheckMetadataFilesAndGetProjectMetadata(string path)
        {
            return pribevioDataStorage.CheckMetadataFilesAndGetProjectMetadata(path);
        }

        /// <summary>
        /// Returns the live cached list, which later reloads empty and replace.
        /// </summary>
        public List<ProjectMetadata> GetAllProjectsMetadata()
        {
            return projectsMetadata;
        }

        public async Task<DocumentsMetadataCollection> GetDocumentMetadataCollectionByPath(string folderPath)
        {
            return await pribevioDataStorage.GetDocumentMetadataByPathAsync(folderPath);
        }

        public async Task UpdateDocumentMetadataCollection(
            DocumentsMetadataCollection documentsMetadataCollection)
        {
            await pribevioDataStorage.SaveDocumentMetadataAsync(documentsMetadataCollection);
        }

        public async Task SaveProjectMetadata(ProjectMetadata projectMetadata)
        {
            await pribevioDataStorage.WriteProjectMetadata(projectMetadata);
        }

        /// <summary>
        /// Stops autosave, then saves every version and packs the project under the lock. It clears
        /// the current project after a save or a swallowed failure. In a custom location a failure
        /// is rethrown as FailedSavingToLocationException and the project stays current. A null
        /// version service returns early and also leaves the project current.
        /// </summary>
        public async Task SaveAndCloseActiveProject()
        {
            logger.Log(new LogEntry(LoggingEventType.Information, "ProjectService Saving project", null));

            if (versionSavingCheckTimer != null)
            {
                logger.Log(new LogEntry(LoggingEventType.Debug, "ProjectService Stops auto-saving timer", null));

                StopAutoSave();
            }

            // The timer is already stopped at this point, so returning here leaves autosave off.
            if (currentProject == null)
            {
                logger.Log(new LogEntry(LoggingEventType.Information, "ProjectService Current project is not set, nothing to save.", null));
                return;
            }

            await saveSemaphore.WaitAsync();

            try
            {
                if (VersionService == null)
                {
                    logger.Log(new LogEntry(LoggingEventType.Error, "ProjectService: Version service is null", null));
                    return;
                }

                if (await TrySaveProjectOnClose(currentProject.Id, VersionService))
                {
                    logger.Log(new LogEntry(LoggingEventType.Information, $"ProjectService Project {currentProject.Id} is saved", null));
                }
                else
                {
                    logger.Log(new LogEntry(LoggingEventType.Information, $"ProjectService Project {currentProject.Id} is not saved", null));
                }
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Fatal, "ProjectService was not able to save the project, data could be lost", ex));

                // In the default location the failure is only logged, and the method goes on to
                // clear the current project below.
                if (!storageSettings.UseDefaultRootPath)
                {
                    throw new FailedSavingToLocationException(ex.Message);
                }
            }
            finally
            {
                saveSemaphore.Release();
            }
            currentProject = null;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reloads when the cache is null, or when
        /// the id is missing and the default location is in use. For a custom location with a
        /// missing id, it returns false without a reload.
        /// </summary>
        private async Task<bool> TrySaveProjectOnClose(string projectId, IVersionService versionService)
        {
            if (projectsMetadata == null || !projectsMetadata.Any(i => i.Id == projectId) && storageSettings.UseDefaultRootPath)
            {
                await ReloadProjectsAsync();
            }

            var projectMetaData = projectsMetadata.FirstOrDefault(i => i.Id == projectId);
            if (projectMetaData == null)
            {
                logger.Log(new LogEntry(LoggingEventType.Fatal, "TrySaveProjectOnClose: Project metadata is null.", null));
                return false;
            }

            // Updates only the cached entry; this method does not call WriteProjectMetadata
            // itself.
            projectMetaData.Updated = DateTime.Now;

            foreach (var pribevioVersionToSave in versionService.GetAllVersions())
            {
                // The caller passes currentProject.Id as projectId, so both ids name the same
                // project.
                await pribevioDataStorage.SaveVersionAsync(currentProject.Id, pribevioVersionToSave.ToVersion());
                await pribevioDataStorage.UpdateProjectMetadata(currentProject.Id, pribevioVersionToSave.CreatedAt.ToString("yyyyMMddTHHmmss"), true);
            }
            await SaveProjectAsZip(projectId, projectMetaData.Name,true);
            return true;
        }

        /// <summary>
        /// Loads the cache only when it is null or empty, and throws if storage still yields null.
        /// </summary>
        private async Task ReloadProjectMetadata()
        {
            if (projectsMetadata == null || !projectsMetadata.Any()) await ReloadProjectsAsync();
            if (projectsMetadata == null) throw new NullReferenceException("projectsMetadata");
        }

        /// <summary>
        /// Runs one autosave. It writes the active version only when that version is flagged as
        /// needing saving, but in a custom location it exports the package on every tick. Without
        /// an open project or an active version it does nothing.
        /// </summary>
        private async Task OnSaveProject()
        {
            logger.Log(new LogEntry(LoggingEventType.Debug, "ProjectService Stops auto-saving timer", null));

            var activeVersion = VersionService?.GetActiveVersion();

            if (currentProject == null || activeVersion == null) { return; }

            if (VersionService.ActiveVersionNeedsSaving)
            {
                // The flag is cleared before writing, so edits made during the save set it again;
                // the catch below restores it if the write fails.
                VersionService.ActiveVersionNeedsSaving = false;
                try
                {
                    // Set project updated datetime to the current datetime
                    projectsMetadata.Find(i => i.Id == currentProject.Id).Updated = DateTime.Now;

                    await pribevioDataStorage.SaveVersionAsync(currentProject.Id, activeVersion.ToVersion());
                    await pribevioDataStorage.UpdateProjectMetadata(currentProject.Id,
                        activeVersion.CreatedAt.ToString("yyyyMMddTHHmmss"), true);

                    logger.Log(new LogEntry(LoggingEventType.Debug, $"ProjectService {currentProject.Id} active version is saved", null));
                }
                catch
                {
                    VersionService.ActiveVersionNeedsSaving = true;
                    throw;
                }
            }

            // Export failures here are logged and shown once through suppressSavingError, not
            // thrown.
            await SaveProjectAsZip(currentProject.Id,currentProject.Name);
        }

        private async Task<Project> ProjectFromProjectMetadata(ProjectMetadata projectMetadata)
        {
            var versionService = versionServiceFactory.CreateVersionService(projectMetadata.Id);
            await versionService.AddExistingVersions(projectMetadata.VersionFileNames);

			var project = new Project(versionService, documentStorage)
            {
                Created = projectMetadata.Created,
                Updated = projectMetadata.Updated,
                Id = projectMetadata.Id,
                Name = projectMetadata.Name,
            };
            return project;
		}

        private void StartAutoSave()
        {
            logger.Log(new LogEntry(LoggingEventType.Debug, "ProjectService Starts auto-saving timer", null));

            versionSavingCheckTimer.Enabled = true;
            versionSavingCheckTimer.Start();
        }

        private void StopAutoSave()
        {
            logger.Log(new LogEntry(LoggingEventType.Debug, "ProjectService Stops auto-saving timer", null));

            versionSavingCheckTimer.Enabled = false;
            versionSavingCheckTimer.Stop();
        }

        /// <summary>
        /// Wires Elapsed and takes the interval from the AutosavingInterval setting.
        /// </summary>
        private void SetupVersionSavingCheckTimer(int interval)
        {
            versionSavingCheckTimer.Interval = interval;
            versionSavingCheckTimer.Elapsed += OnTimedVersionSavingCheck;
            versionSavingCheckTimer.AutoReset = false;
            versionSavingCheckTimer.Enabled = false;
        }

        /// <summary>
        /// Because this is an async void event handler, no caller can observe its exceptions, so
        /// failures from OnSaveProject are caught and logged here.
        /// </summary>
        private async void OnTimedVersionSavingCheck(object sender, System.Timers.ElapsedEventArgs e)
        {
            logger.Log(new LogEntry(LoggingEventType.Debug, "ProjectService Stops auto-saving timer", null));

            // WaitAsync(0) returns false at once if another save holds the lock; the timer is then
            // re-armed so the save is tried again one interval later.
            if (!await saveSemaphore.WaitAsync(0)) // Lets try to obtain an unique lock to be sure the file is not saving by another method
            {
                StartAutoSave();
                return;
            }

            try
            {
                await OnSaveProject();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "ProjectService: auto saving cause an exception", ex));
            }
            finally
            {
                // Releases the lock and re-arms the timer whether or not the save succeeded.
                saveSemaphore.Release();
                StartAutoSave();
            }
        }

        /// <summary>
        /// Does nothing in the default location or for an empty id. With removeTempFolder true, it
        /// exports, unlocks and deletes the working data inside a progress window and rethrows any
        /// failure as FailedSavingToLocationException. Otherwise it exports and locks, logging
        /// failures and showing the dialog only once.
        /// </summary>
        private async Task SaveProjectAsZip(string projectId, string projectName, bool removeTempFolder = false)
        {
            await Task.Run(() =>
            {
                if (!storageSettings.UseDefaultRootPath && !string.IsNullOrEmpty(projectId))
                {
                    if (removeTempFolder)
                    {
                        windowService.ShowProgressWindow(() =>
                        {
                            SaveProjectOnClose(projectId, projectName);
                        },out Exception exception);

                        // The exception captured by the progress window is turned into
                        // FailedSavingToLocationException; Task.Run then carries it to the
                        // awaiting caller.
                        if (exception != null)
                        {
                            throw new FailedSavingToLocationException(exception.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            // For example, a project named Report with an empty SaveAsFileName is
                            // written to Report.dsfss inside ProjectPath.
                            zipService.ExportToZip(GetPathToProject(projectId),
                                Path.Combine(storageSettings.ProjectPath,
                                    string.IsNullOrEmpty(SaveAsFileName) ? projectName + ".dsfss" : SaveAsFileName));
                            // Locking after every export keeps the project locked while it stays
                            // open; SaveProjectOnClose unlocks it.
                            projectLockService.LockProject(projectName);
                        }
                        catch (Exception ex)
                        {
                            logger.Log(new LogEntry(LoggingEventType.Error, "ProjectService: Saving project as zip failed", ex));
                            // don't flood users with esception
                            if (!suppressSavingError)
                            {
                                windowService.ShowMessageDialog(Properties.Resources.ProgressWindow_SavingFailed);
                                suppressSavingError = true;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The same export as the background save, followed by unlocking the project and deleting
        /// its working data. Exceptions propagate to the progress window.
        /// </summary>
        private void SaveProjectOnClose(string projectId, string projectName)
        {
        
            zipService.ExportToZip(GetPathToProject(projectId),
              Path.Combine(storageSettings.ProjectPath,
                  string.IsNullOrEmpty(SaveAsFileName) ? projectName + ".dsfss" : SaveAsFileName));
            projectLockService.UnlockProject(projectName);
            ClearProjectDataFiles(projectId);
        }

        /// <summary>
        /// Acts only for a custom location. When the working data folder differs from the package
        /// folder, it deletes every subfolder of ProjectDataPath, not only this project's, logging
        /// each failure separately. It then deletes this project's folder if that folder still
        /// exists; errors from that last delete propagate.
        /// </summary>
        public void ClearProjectDataFiles(string projectId)
        {
            if (!storageSettings.UseDefaultRootPath)
            {
                if (storageSettings.ProjectDataPath != storageSettings.ProjectPath)
                {
                    foreach (string directoryPath in Directory.GetDirectories(storageSettings.ProjectDataPath))
                    {
                        try
                        {
                            Directory.Delete(directoryPath, true);
                        }
                        catch( Exception ex)
                        {
                            logger.Log(new LogEntry(LoggingEventType.Error, "ProjectService: ClearTempDataFolder Exception: ", ex));
                        }
                    }
                }
                if (!string.IsNullOrEmpty(projectId) && Directory.Exists(GetPathToProject(projectId)))
                {
                    Directory.Delete(GetPathToProject(projectId), true);
                }
            }
        }
    }
}
