using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using ObreLix.Models.DataStorage.Enums;
using ObreLix.Models.DataStorage.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Provides API methods for pribevio data storage
    /// </summary>
    public class PribevioDataStorage : IPribevioDataStorage
    {
        private readonly IPribevioXmlFileStorage pribevioXmlFileStorage;
        private readonly IBinaryDataStorage binaryDataStorage;

        /// <summary>
        /// Create new instance of object
        /// </summary>
        /// <param name="_pribevioXmlFileStorage">Xml file storage</param>
        /// <param name="_binaryDataStorage">Binary data storage</param>
        public PribevioDataStorage(IPribevioXmlFileStorage _pribevioXmlFileStorage, IBinaryDataStorage _binaryDataStorage)
        {
            pribevioXmlFileStorage = _pribevioXmlFileStorage;
            binaryDataStorage = _binaryDataStorage;
        }

        /// <summary>
        /// Get projects metadata async
        /// </summary>
        /// <returns>Projects Metadata list</returns>
        public async Task<List<ProjectMetadata>> GetProjectsMetadataAsync()
        {
            List<ProjectMetadata> projectsMetadata = await pribevioXmlFileStorage.ReadProjectsMetadataAsync();

            List<ProjectMetadata> validProjects = new List<ProjectMetadata>();

            foreach (ProjectMetadata item in projectsMetadata)
            {
                // Each listed project is checked on disk; entries whose metadata files fail the
                // check are dropped instead of failing the whole list.
                ProjectMetadata validProject = CheckMetadataFilesAndGetProjectMetadata(pribevioXmlFileStorage.GetPathToProject(item.Id));

                if (validProject != null)
                    validProjects.Add(validProject);
            }

            return validProjects;
        }

        /// <summary>
        /// Create new project
        /// </summary>
        /// <param name="projectMetadata">Metadata for project</param>
        /// <param name="documentsMetadataCollection">DoucmentMetadata for project</param>
        /// <returns>New Project metadata</returns>
        public async Task<ProjectMetadata> CreateProjectAsync(ProjectMetadata projectMetadata, DocumentsMetadataCollection documentsMetadataCollection)
        {
            ProjectMetadata project = projectMetadata;

            // The project file is written before the document metadata; if the second write fails,
            // the project exists without its documents file.
            await pribevioXmlFileStorage.WriteProjectAsync(projectMetadata);

            await pribevioXmlFileStorage.WriteDocumentMetadataAsync(documentsMetadataCollection);

            return project;
        }

        /// <summary>
        /// Rename project
        /// </summary>
        /// <param name="projectId">Project to be renamed</param>
        /// <param name="newName">Project new name</param>
        public async Task RenameProjectAsync(string projectId, string newName)
        {
            await pribevioXmlFileStorage.RenameProjectAsync(projectId, newName);
        }

        /// <summary>
        /// Remove project from data storage
        /// </summary>
        /// <param name="projectId">Project to remove</param>
        /// <returns></returns>
        public async Task RemoveProjectAsync(string projectId)
        {
            await pribevioXmlFileStorage.DeleteProjectAsync(projectId);
        }

        /// <summary>
        /// Update project thumbnail with new image
        /// </summary>
        /// <param name="projectId">Project where thumbnail will be updated</param>
        /// <param name="projectThumbnail">New thumbnail</param>
        /// <returns></returns>
        public async Task<string> UpdateProjectThumbnailAsync(string projectId, Image projectThumbnail)
        {
            string newThumbnailPath = await binaryDataStorage.SaveProjectThumbnail(projectThumbnail, projectId);

            // The image is saved first so metadata never points at a file that was not written.
            await UpdateProjectMetadataThumbnailPath(projectId, newThumbnailPath);

            return newThumbnailPath;
        }

        /// <summary>
        /// Get document by projectId and  documentId
        /// </summary>
        /// <param name="projectId">Project in which to look for document</param>
        /// <param name="documentId">Document id to search for</param>
        /// <param name="ocrType">Ocr type selected for document</param>
        /// <returns>Document if exists</returns>
        public async Task<IPribevioDocument> GetDocumentByIdAsync(string projectId, string documentId, OcrType ocrType)
        {
            // Metadata is read before the binary files; a failure there stops the call before any
            // PDF is read.
            DocumentsMetadataCollection documentsMetadataCollection = await GetDocumentMetadataAsync(projectId);

            IPribevioDocument pribevioDocument = await binaryDataStorage.ReadDocumentById(projectId, documentId, ocrType);

            // Without a matching metadata entry the display name stays as loaded, and the document
            // keeps unrotated pages.
            UpdateDocumentDisplayName(documentsMetadataCollection, pribevioDocument);

            UpdateDocumentPageRotations(documentsMetadataCollection, pribevioDocument);

            return pribevioDocument;
        }

        /// <summary>
        /// Get DocumentMetadata from file by projectId
        /// </summary>
        /// <param name="projectId"> Project id to get document metadata for</param>
        /// <returns>Newly created object with restored data</returns>
        public async Task<DocumentsMetadataCollection> GetDocumentMetadataAsync(string projectId)
        {
            return await pribevioXmlFileStorage.ReadDocumentMetadataAsync(projectId);
        }

        /// <summary>
        /// Get DocumentMetadata by folder path
        /// </summary>
        /// <param name="folderPath">Folder to get DocumentMetadata for </param>
        /// <returns>Document Metadata</returns>
        public async Task<DocumentsMetadataCollection> GetDocumentMetadataByPathAsync(string folderPath)
        {
            return await pribevioXmlFileStorage.ReadDocumentMetadataByPathAsync(folderPath);
        }

        /// <summary>
        /// Save document metadata to a xml file
        /// </summary>
        /// <param name="metadataCollection">MetadataCollection to save</param>
        /// <returns>True if saved correctly, false otherwise</returns>
        public async Task<bool> SaveDocumentMetadataAsync(DocumentsMetadataCollection metadataCollection)
        {
            return await pribevioXmlFileStorage.WriteDocumentMetadataAsync(metadataCollection);
        }

        /// <summary>
        ///  Save document in project data storage
        /// </summary>
        /// <param name="projectId">project data storage id</param>
        /// <param name="document">document to save</param>
        public async Task SaveDocumentAsync(string projectId, IPribevioDocument document)
        {
            await binaryDataStorage.SaveDocument(document, projectId);
        }

        /// <summary>
        /// Save a document into data storage for a given project
        /// </summary>
        /// <param name="projectId">ID of the project to which the document belongs</param>
        /// <param name="document">Document to save</param>
        /// <param name="index">Index to save</param>
        /// <param name="tables">Tables to save</param>
        public void SaveDocument(string projectId, IDocument document, IndexCollection index, Dictionary<int, List<Table>> tables)
        {
            binaryDataStorage.SaveDocument(document, projectId, index, tables);
        }

        /// <summary>
        /// Get versions
        /// </summary>
        /// <param name="projectId">Project containing the versions</param>
        /// <param name="versionNames">version file paths</param>
        /// <returns></returns>
        public async Task<List<Version>> GetVersionsAsync(string projectId, List<string> versionNames)
        {
            return await pribevioXmlFileStorage.ReadVersions(projectId, versionNames);
        }

        /// <summary>
        /// Save version in project
        /// </summary>
        /// <param name="projectId">Project to save document in</param>
        /// <param name="version">Version object</param>
        /// <returns></returns>
        public async Task SaveVersionAsync(string projectId, Version version)
        {
            // The file name comes from the DateCreated string and must equal the name
            // UpdateProjectMetadata builds from the same value, or the project metadata will list
            // a missing file.
            string versionFileName = $"Version_{version.DateCreated}.xml";
            await pribevioXmlFileStorage.WriteVersion(version, projectId, versionFileName);
        }

        /// <summary>
        /// Remove version 
        /// </summary>
        /// <param name="projectId">Project where to remove version from</param>
        /// <param name="versionFileName">Version to remove</param>
        public async Task RemoveVersionAsync(string projectId, string versionFileName)
        {
            await pribevioXmlFileStorage.DeleteVersionAsync(projectId, versionFileName);
        }

        /// <summary>
        /// Update project metadata file
        /// </summary>
        /// <param name="projectId">Project id</param>
        /// <param name="dateCreated">The date on which version is created</param>
        /// <param name="isVersionCreation">If change to be added or removed</param>
        public async Task UpdateProjectMetadata(string projectId, string dateCreated, bool isVersionCreation)
        {
            // Must match the naming in SaveVersionAsync exactly for add and remove to find the
            // entry.
            string changeValue = $"Version_{dateCreated}.xml";

            await pribevioXmlFileStorage.UpdateProjectMetadata(projectId, changeValue, isVersionCreation);
        }

        /// <summary>
        /// Get path to project directory from project id
        /// </summary>
        /// <param name="projectId">Project to get path to </param>
        /// <returns>Project path</returns>
        public string GetPathToProject(string projectId)
        {
            return pribevioXmlFileStorage.GetPathToProject(projectId);
        }

        /// <summary>
        /// Get project metadata by project path
        /// </summary>
        /// <param name="path">Project path</param>
        /// <returns>Project metadata</returns>
        public ProjectMetadata CheckMetadataFilesAndGetProjectMetadata(string path)
        {
            return pribevioXmlFileStorage.CheckMetadataFilesAndGetProjectMetadata(path);
        }

        /// <summary>
        /// Create document metadata from document
        /// </summary>
        /// <param name="projectId">Project to get path from</param>
        /// <param name="originalFilePath">Original document path</param>
        /// <param name="hash">Hash for document</param>
        /// <returns>New document metadata</returns>
        public DocumentMetadata CreateDocumentMetadata(string projectId, string originalFilePath, string hash)
        {
            // The new GUID is both the metadata Id and the stored PDF name, which ties metadata to
            // the binary files.
            string guid = Guid.NewGuid().ToString();
            string originalFileName = Path.GetFileName(originalFilePath);
            string newDocumentPath = Path.Combine(pribevioXmlFileStorage.GetPathToProject(projectId), $"{guid}.pdf");

            DocumentMetadata newDocumentMetadata = new DocumentMetadata
            {
                DocumentPath = newDocumentPath,
                Id = guid,
                OriginalDocumentHash = hash,
                OriginalDocumentPath = originalFilePath,
                DisplayName = !string.IsNullOrEmpty(originalFileName) ? originalFileName : $"{guid}.pdf",
                ImportedAt = DateTime.Now
            };

            return newDocumentMetadata;
        }

        /// <summary>
        /// Save document metadata to a project
        /// </summary>
        /// <param name="projectId">Project where to save document</param>
        /// <param name="documentMetadata">Document metadata</param>
        public async Task SaveDocumentMetadata(string projectId, DocumentMetadata documentMetadata)
        {
            // Read-modify-write of the whole collection; two concurrent calls can lose one of the
            // additions. Adding the same metadata twice creates duplicate entries.
            DocumentsMetadataCollection docMetadata = await GetDocumentMetadataAsync(projectId);

            docMetadata.DocumentsMetadata.Add(documentMetadata);

            await SaveDocumentMetadataAsync(docMetadata);
        }

        /// <summary>
        /// Remove document from data storage
        /// </summary>
        /// <param name="projectId">Project where document exists</param>
        /// <param name="originalPath">Document path</param>
        public async Task<string> RemoveDocumentFromDocumentMetadata(string projectId, string originalPath)
        {
            DocumentsMetadataCollection documentsMetadataCollection = await GetDocumentMetadataAsync(projectId);

            // Only the first entry with this original path is removed; other duplicates stay.
            // Matching is exact and case-sensitive.
            DocumentMetadata documentMetada = documentsMetadataCollection.DocumentsMetadata.FirstOrDefault(doc => doc.OriginalDocumentPath == originalPath);

            if (documentMetada != null)
            {
                documentsMetadataCollection.DocumentsMetadata.Remove(documentMetada);

                await SaveDocumentMetadataAsync(documentsMetadataCollection);

                return documentMetada.Id;
            }

            // An empty string means no entry matched and nothing was written.
            return string.Empty;
        }

        /// <summary>
        /// Write xml project metadata file
        /// </summary>
        /// <param name="projectMetadata">Project metadata</param>
        public async Task WriteProjectMetadata(ProjectMetadata projectMetadata)
        {
            await pribevioXmlFileStorage.WriteProjectMetadataAsync(projectMetadata);
        }

        /// <summary>
        /// Update thumbnail path in xml project metadata file
        /// </summary>
        /// <param name="projectId">Project where to update path</param>
        /// <param name="thumbnailPath">New thumbnail path</param>
        private async Task UpdateProjectMetadataThumbnailPath(string projectId, string thumbnailPath)
        {
            await pribevioXmlFileStorage.UpdateProjectMetadataThumbnailPath(projectId, thumbnailPath);
        }

        /// <summary>
        /// Update document name for document
        /// </summary>
        /// <param name="documentsMetadataCollection">Project metadata</param>
        /// <param name="pribevioDocument">Document</param>
        private void UpdateDocumentDisplayName(DocumentsMetadataCollection documentsMetadataCollection, IPribevioDocument pribevioDocument)
        {
            // An empty or missing collection leaves the display name unchanged.
            if (documentsMetadataCollection == null || documentsMetadataCollection.DocumentsMetadata == null || !documentsMetadataCollection.DocumentsMetadata.Any())
                return;

            DocumentMetadata docMetadata = documentsMetadataCollection.DocumentsMetadata.FirstOrDefault(d => d.Id == pribevioDocument.Id);

            if (docMetadata != null)
                pribevioDocument.DisplayName = docMetadata.DisplayName;
        }

        /// <summary>
        /// Write the rotation based on changed data
        /// </summary>
        /// <param name="documentsMetadataCollection">Project metadata</param>
        /// <param name="pribevioDocument">Document</param>
        private void UpdateDocumentPageRotations(DocumentsMetadataCollection documentsMetadataCollection, IPribevioDocument pribevioDocument)
        {
            if (pribevioDocument == null || documentsMetadataCollection == null)
                return;

            DocumentMetadata docMetadata = documentsMetadataCollection.DocumentsMetadata?.FirstOrDefault(d => d.Id == pribevioDocument.Id);

            if (docMetadata == null)
                return;

            // A null PageRotations list throws here. Page numbers are passed as stored, so they
            // must use the numbering GetPageRotation expects.
            foreach (PageAndRotation pageAndRotation in docMetadata.PageRotations)
            {
                pribevioDocument.GetPageRotation(pageAndRotation.PageNumber).ActualRotation = pageAndRotation.Rotation;
            }
        }

        /// <summary>
        /// Delete all document stored in directory
        /// </summary>
        /// <param name="projectId">Project where document exists</param>
        /// <param name="documentId">Document id</param>
        public void RemoveDocument(string projectId, string documentId)
        {
            binaryDataStorage.DeleteDocument(projectId, documentId);
        }

        /// <summary>
        /// Save indexed document to path
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="path">New path</param>
        /// <param name="projectId">Project where to save it</param>
        public async Task SaveIndexedDocumentToPathAsync(IPribevioDocument document, string path, string projectId)
        {
            // The document is copied first; its metadata keeps document.Id, the written path and the
            // display name, and records the new path as the original path.
            await binaryDataStorage.SaveCachedDocument(document, path);
            var docMetadata = CreateDocumentMetadata(projectId, path, document.Checksum);
            docMetadata.Id = document.Id;
            docMetadata.DocumentPath = path;
            docMetadata.DisplayName = document.DisplayName;
            await SaveDocumentMetadata(projectId, docMetadata);
        }
    }
}
