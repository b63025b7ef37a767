/*
 * Declares the operations behind stored projects: project metadata (list, write, rename, delete,
 * thumbnail path), versions addressed by project id and file name, and document metadata
 * collections found by project id or by folder path. Nearly every member returns a Task to await.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Defines the methods for manipulation over data in xml file storage.
    /// </summary>
    public interface IPribevioXmlFileStorage
	{
        Task<List<ProjectMetadata>> ReadProjectsMetadataAsync();

        Task WriteProjectAsync(ProjectMetadata projectMetadata);

        Task RenameProjectAsync(string projectId, string newName);

        Task DeleteProjectAsync(string projectId);

        Task WriteVersion(Version version, string projectId, string fileName);

        Task<List<Version>> ReadVersions(string projectId, List<string> versionNames);

        Task DeleteVersionAsync(string projectId, string versionFileName);

        Task UpdateProjectMetadata(string projectId, string fileName, bool toAdd);

        Task<bool> WriteDocumentMetadataAsync(DocumentsMetadataCollection documentsMetadataCollection);

        Task<DocumentsMetadataCollection> ReadDocumentMetadataAsync(string projectId);     

        /// <summary>
        /// This and the next member are the only synchronous members of the interface.
        /// </summary>
        string GetPathToProject(string projectId);

        ProjectMetadata CheckMetadataFilesAndGetProjectMetadata(string path);

        Task UpdateProjectMetadataThumbnailPath(string projectId, string thumbnailPath);

        /// <summary>
        /// Gives the same result type as ReadDocumentMetadataAsync, but finds it by folder path
        /// instead of project id.
        /// </summary>
        Task<DocumentsMetadataCollection> ReadDocumentMetadataByPathAsync(string folderPath);

        Task WriteProjectMetadataAsync(ProjectMetadata projectMetadata);
    }
}
