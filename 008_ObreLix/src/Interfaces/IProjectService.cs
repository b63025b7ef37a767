/*
 * Declares project operations over an exposed document storage and version service. It covers
 * creating, initialising, loading, reloading, renaming and removing projects, reading and saving
 * project and document metadata, updating thumbnails, and writing project files to disk.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using ObreLix.Models;
using ObreLix.Models.DataStorage;

namespace ObreLix.Interfaces
{
    public interface IProjectService
    {
        IDocumentStorage DocumentStorage { get; }

        IVersionService VersionService { get; }

        string SaveAsFileName { get; set; }

        void CreateProject();

        /// <summary>
        /// Initialisation takes both an id and a name, whereas loading, removing and locating a
        /// project take the id alone.
        /// </summary>
        Task InitProject(string projectId, string projectName);

        Project GetCurrentProject();

        void ClearCurrentProject();

        Task<bool> LoadProjectAsync(string projectId);

        Task ReloadProjectsAsync();

        Task RenameProject(string projectId, string newName);

        void RemoveProject(string projectId);

        Task UpdateProjectThumbnail(string projectId, Image projectThumbnail);

        string GetPathToProject(string projectId);

        ProjectMetadata CheckMetadataFilesAndGetProjectMetadata(string path);

        List<ProjectMetadata> GetAllProjectsMetadata();

        Task<DocumentsMetadataCollection> GetDocumentMetadataCollectionByPath(string folderPath);

        Task UpdateDocumentMetadataCollection(DocumentsMetadataCollection documentsMetadataCollection);

        Task SaveProjectMetadata(ProjectMetadata projectMetadata);

        Task SaveAndCloseActiveProject();

        /// <summary>
        /// Sync all project data with the storage files
        /// </summary>
        Task SaveProjectFilesToDiskAsync();

        /// <summary>
        /// Synchronous, unlike most other project-file operations here, and keyed by project id.
        /// </summary>
        void ClearProjectDataFiles(string projectId);
    }
}
