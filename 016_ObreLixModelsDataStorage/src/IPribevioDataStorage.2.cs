using QualeZo.Models.Documents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using ObreLix.Models.DataStorage.Enums;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// File storage data.
    /// </summary>
    public interface IPribevioDataStorage
    {
        /// <summary>
        /// Get project entries for displaying in start window.
        /// </summary>
        /// <returns><see cref="ProjectMetadata"/> for loaded projects.</returns>
        Task<List<ProjectMetadata>> GetProjectsMetadataAsync();

        /// <summary>
        /// Create project and save it to the storage.
        /// </summary>
        /// <param name="projectMetadata">Project metadata.</param>
        Task<ProjectMetadata> CreateProjectAsync(ProjectMetadata projectMetadata, 
            DocumentsMetadataCollection documentsMetadataCollection);

        /// <summary>
        /// Delete project directory.
        /// </summary>
        /// <param name="projectId">Project unique identifier.</param>
        Task RemoveProjectAsync(string projectId);

        /// <summary>
        /// Rename project.
        /// </summary>
        /// <param name="projectId">Project unique Id.</param>
        /// <param name="newName">Project new name to use.</param>
        Task RenameProjectAsync(string projectId, string newName);

        /// <summary>
        /// Update project thumbnail image.
        /// </summary>
        /// <param name="projectId">Project unique Id.</param>
        /// <param name="projectThumbnail"><see cref="Image"/> which will be new thumbnail.</param>
        /// <returns></returns>
        Task<string> UpdateProjectThumbnailAsync(string projectId, Image projectThumbnail);

        //files.

        Task<IPribevioDocument> GetDocumentByIdAsync(string projectId, string documentId, OcrType ocrType);

        /// <summary>
        /// Write document to path.
        /// </summary>
        /// <param name="projectId">Project unique id.</param>
        /// <param name="document">File to write.</param>
        Task SaveDocumentAsync(string projectId, IPribevioDocument document);

        /// <summary>
        /// Synchronous save of a document with its index and tables, keyed by page number.
        /// </summary>
        void SaveDocument(string projectId, IDocument document, IndexCollection index, Dictionary<int, List<Table>> tables);

        //versions.

        /// <summary>
        /// Read versions from path.
        /// </summary>
        /// <param name="projectId">Project unique id.</param>
        /// <returns>List with <see cref="Version"/></returns>
        Task<List<Version>> GetVersionsAsync(string projectId, List<string> versionNames);

        /// <summary>
        /// Save version to project directory.
        /// </summary>
        /// <param name="version">Version to save.</param>
        Task SaveVersionAsync(string projectId, Version version);

        /// <summary>
        /// Delete version from path.
        /// </summary>
        /// <param name="projectId">Project unique id.</param>
        /// <param name="versionId">Version unique id.</param>
        Task RemoveVersionAsync(string projectId, string versionId);

        /// <summary>
        /// The toAdd flag selects whether the entry is added to or removed from the project
        /// metadata.
        /// </summary>
        Task UpdateProjectMetadata(string projectId, string dateCreated, bool toAdd);

        /// <summary>
        /// Get documents metadata.
        /// </summary>
        /// <param name="projectId">Project unique id.</param>
        /// <returns><see cref="DocumentsMetadataCollection"/></returns>
        Task<DocumentsMetadataCollection> GetDocumentMetadataAsync(string projectId);

        /// <summary>
        /// Save document metadata collection.
        /// </summary>
        /// <param name="metadataCollection">Metadata to save.</param>
        /// <returns>If saving was successful.</returns>
        Task<bool> SaveDocumentMetadataAsync(DocumentsMetadataCollection metadataCollection);

        /// <summary>
        /// Resolves the project's folder from its id.
        /// </summary>
        string GetPathToProject(string projectId);

        /// <summary>
        /// Reads project metadata from a folder path, which may lie outside the project root.
        /// </summary>
        ProjectMetadata CheckMetadataFilesAndGetProjectMetadata(string path);

        /// <summary>
        /// Builds metadata for a source file from its original path and hash; it is not saved until
        /// SaveDocumentMetadata is called.
        /// </summary>
        DocumentMetadata CreateDocumentMetadata(string projectId, string originalFilePath, string hash);

        Task SaveDocumentMetadata(string projectId, DocumentMetadata documentMetadata);

        /// <summary>
        /// Reads document metadata from a folder path rather than a project id.
        /// </summary>
        Task<DocumentsMetadataCollection> GetDocumentMetadataByPathAsync(string folderPath);

        Task WriteProjectMetadata(ProjectMetadata projectMetadata);

        /// <summary>
        /// Returns a string identifying the removed entry.
        /// </summary>
        Task<string> RemoveDocumentFromDocumentMetadata(string projectId, string originalPath);

        void RemoveDocument(string projectId, string documentId);

        /// <summary>
        /// Writes an indexed document to an explicit path within the project.
        /// </summary>
        Task SaveIndexedDocumentToPathAsync(IPribevioDocument document, string path, string projectId);        
    }
}
