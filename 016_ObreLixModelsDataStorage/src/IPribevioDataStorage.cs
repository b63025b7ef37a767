using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using ObreLix.Models.DataStorage.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Specifies a common storage interface
    /// </summary>
    public interface IPribevioDataStorage
    {
        /// <summary>
        /// Read project list
        /// </summary>
        /// <returns>A collection containing available projects</returns>
        Task<List<ProjectMetadata>> GetProjectsMetadataAsync();

        /// <summary>
        /// Create project in data storage
        /// </summary>
        /// <param name="projectMetadata">Metadata for project to be created</param>
        /// <param name="documentsMetadataCollection">Metadata collection for project to be created</param>
        /// <returns>Newly created object</returns>
        Task<ProjectMetadata> CreateProjectAsync(ProjectMetadata projectMetadata, DocumentsMetadataCollection documentsMetadataCollection);

        /// <summary>
        /// Rename project in data storage
        /// </summary>
        /// <param name="projectId">Project to be renamed</param>
        /// <param name="newName">New project name</param>
        Task RenameProjectAsync(string projectId, string newName);

        /// <summary>
        /// Remove project in data storage
        /// </summary>
        /// <param name="projectId">Project id</param>
        Task RemoveProjectAsync(string projectId);

        /// <summary>
        /// Update project thumbnail
        /// </summary>
        /// <param name="projectId">Project to be updated</param>
        /// <param name="projectThumbnail">New project thumbnail</param>
        /// <returns>New thumbnail path</returns>
        Task<string> UpdateProjectThumbnailAsync(string projectId, Image projectThumbnail);

        /// <summary>
        /// Get document by projectId and  documentId
        /// </summary>
        /// <param name="projectId">Project in which to look for document</param>
        /// <param name="documentId">Document id to search for</param>
        /// <param name="ocrType">Ocr type selected for document</param>
        /// <returns>Document if exists</returns>
        Task<IPribevioDocument> GetDocumentByIdAsync(string projectId, string documentId, OcrType ocrType = OcrType.None);

        /// <summary>
        /// Get DocumentMetadata from file by projectId
        /// </summary>
        /// <param name="projectId"> Project id to get document metadata for</param>
        /// <returns>Newly created object with restored data</returns>
        Task<DocumentsMetadataCollection> GetDocumentMetadataAsync(string projectId);

        /// <summary>
        /// Get DocumentMetadata by folder path
        /// </summary>
        /// <param name="folderPath">Folder to get DocumentMetadata for </param>
        /// <returns>Document Metadata</returns>
        Task<DocumentsMetadataCollection> GetDocumentMetadataByPathAsync(string folderPath);

        /// <summary>
        /// Save document metadata to a xml file
        /// </summary>
        /// <param name="metadataCollection">MetadataCollection to save</param>
        /// <returns>True if saved correctly, false otherwise</returns>
        Task<bool> SaveDocumentMetadataAsync(DocumentsMetadataCollection metadataCollection);

        /// <summary>
        ///  Save document in project data storage
        /// </summary>
        /// <param name="projectId">project data storage id</param>
        /// <param name="document">document to save</param>
        Task SaveDocumentAsync(string projectId, IPribevioDocument document);

        /// <summary>
        /// Save a document into data storage for a given project
        /// </summary>
        /// <param name="projectId">ID of the project to which the document belongs</param>
        /// <param name="document">Document to save</param>
        /// <param name="index">Indecies for this document</param>
        /// <param name="tables">Tables for this document</param>
        void SaveDocument(string projectId, IDocument document, IndexCollection index, Dictionary<int, List<Table>> tables);

        /// <summary>
        /// Get versions
        /// </summary>
        /// <param name="projectId">Project containing the versions</param>
        /// <param name="versionNames">version file paths</param>
        /// <returns></returns>
        Task<List<Version>> GetVersionsAsync(string projectId, List<string> versionNames);

        /// <summary>
        /// Save version in project
        /// </summary>
        /// <param name="projectId">Project to save document in</param>
        /// <param name="version">Version object</param>
        /// <returns></returns>
        Task SaveVersionAsync(string projectId, Version version);

        /// <summary>
        /// Remove version 
        /// </summary>
        /// <param name="projectId">Project where to remove version from</param>
        /// <param name="versionFileName">Version to remove</param>
        Task RemoveVersionAsync(string projectId, string versionFileName);

        /// <summary>
        /// Update project metadata file
        /// </summary>
        /// <param name="projectId">Project id</param>
        /// <param name="dateCreated">The date on which version is created</param>
        /// <param name="isVersionCreation">If change to be added or removed</param>
        Task UpdateProjectMetadata(string projectId, string dateCreated, bool isVersionCreation);

        /// <summary>
        /// Get path to project directory from project id
        /// </summary>
        /// <param name="projectId">Project to get path to </param>
        /// <returns>Project path</returns>
        string GetPathToProject(string projectId);

        /// <summary>
        /// Get project metadata by project path
        /// </summary>
        /// <param name="path">Project path</param>
        /// <returns>Project metadata</returns>
        ProjectMetadata CheckMetadataFilesAndGetProjectMetadata(string path);

        /// <summary>
        /// Create document metadata from document
        /// </summary>
        /// <param name="projectId">Project to get path from</param>
        /// <param name="originalFilePath">Original document path</param>
        /// <param name="hash">Hash for document</param>
        /// <returns>New document metadata</returns>
        DocumentMetadata CreateDocumentMetadata(string projectId, string originalFilePath, string hash);

        /// <summary>
        /// Save document metadata to a project
        /// </summary>
        /// <param name="projectId">Project where to save document</param>
        /// <param name="documentMetadata">Document metadata</param>
        Task SaveDocumentMetadata(string projectId, DocumentMetadata documentMetadata);

        /// <summary>
        /// Remove document from data storage
        /// </summary>
        /// <param name="projectId">Project where document exists</param>
        /// <param name="originalPath">Document path</param>
        Task<string> RemoveDocumentFromDocumentMetadata(string projectId, string originalPath);

        /// <summary>
        /// Write xml project metadata file
        /// </summary>
        /// <param name="projectMetadata">Project metadata</param>
        Task WriteProjectMetadata(ProjectMetadata projectMetadata);

        /// <summary>
        /// Delete all document stored in directory
        /// </summary>
        /// <param name="projectId">Project where document exists</param>
        /// <param name="documentId">Document id</param>
        void RemoveDocument(string projectId, string documentId);

        /// <summary>
        /// Save indexed document to path
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="path">New path</param>
        /// <param name="projectId">Project where to save it</param>
        Task SaveIndexedDocumentToPathAsync(IPribevioDocument document, string path, string projectId);
    }
}
