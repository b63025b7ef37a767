/*
 * Keeps each project as a folder named by its id under ProjectDataPath, holding
 * ProjectMetadata.xml, DocumentsMetadataCollection.xml and version files, all handled by
 * XmlSerializer. Every XML write goes through SerializeToFileAsync, which writes a .temp file and
 * then moves it onto the target. Metadata updates follow one pattern: build the path with
 * GetPathToProject, deserialize synchronously, change fields, stamp Updated with local time, then
 * serialize back. WriteProjectAsync is the only method here that creates a project folder, and the
 * document and metadata writes require that folder to exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ObreLix.Models.DataStorage.Interfaces;

namespace ObreLix.Models.DataStorage
{
    public class PribevioXmlFileStorage : IPribevioXmlFileStorage
    {
        /// <summary>
        /// Supplies ProjectDataPath and UseDefaultRootPath; most paths here are built from
        /// ProjectDataPath joined with a project id.
        /// </summary>
        private readonly IFileStorageSettings storageSettings;

        public PribevioXmlFileStorage(IFileStorageSettings _storageSettings)
        {
            this.storageSettings = _storageSettings;
        }

        public async Task<List<ProjectMetadata>> ReadProjectsMetadataAsync()
        {
            // Scans only the immediate subfolders of ProjectDataPath, and an unreadable file is
            // skipped instead of failing the whole read.
            return await DeserializeFromFolderAsync<ProjectMetadata>(storageSettings.ProjectDataPath);
        }
        
        public async Task WriteProjectAsync(ProjectMetadata projectMetadata)
        {
            string projectFolderPath = Path.Combine(storageSettings.ProjectDataPath, projectMetadata.Id);
            // An existing folder for the same id throws, so this call only creates new projects
            // and never overwrites one.
            if  (Directory.Exists(projectFolderPath))
                throw new InvalidOperationException("Project folder path already exists");

            projectMetadata.Updated = DateTime.Now;
            DirectoryInfo projectFolder = Directory.CreateDirectory(projectFolderPath);
            // Assigning Attributes replaces any existing flags with Hidden plus Directory; with
            // the default root path the folder stays visible.
            if (!storageSettings.UseDefaultRootPath)
            {
                projectFolder.Attributes = FileAttributes.Hidden | FileAttributes.Directory;            
            }
            
            string filename = Path.Combine(projectFolderPath, "ProjectMetadata.xml");
            await SerializeToFileAsync(projectMetadata, filename);
        }
        
        public async Task RenameProjectAsync(string projectId, string newName)
        {
            string projectMetadataPath = Path.Combine(GetPathToProject(projectId), "ProjectMetadata.xml");
            // DeserializeFromFile opens with FileMode.Open, so a missing ProjectMetadata.xml
            // throws before the null check is reached.
            ProjectMetadata projectMetadata = DeserializeFromFile<ProjectMetadata>(projectMetadataPath);
            if (projectMetadata == null) return;
            
            projectMetadata.Updated = DateTime.Now;
            projectMetadata.Name = newName;
            await SerializeToFileAsync(projectMetadata, projectMetadataPath);
        }
        
        public async Task DeleteProjectAsync(string projectId)
        {
            string projectFolderPath = Path.Combine(storageSettings.ProjectDataPath, projectId);
            if (!Directory.Exists(projectFolderPath)) return;

            // The recursive delete removes the metadata, the document metadata and the version
            // files together.
            await Task.Run(() => Directory.Delete(projectFolderPath, true));
        }
        
        public async Task WriteVersion(Version version, string projectId, string fileName)
        {
            // fileName is combined as given, with no extension added; DeleteVersionAsync appends
            // .xml itself, so it expects the name without the extension.
            string versionFilePath = Path.Combine(GetPathToProject(projectId), fileName);
            await SerializeToFileAsync(version, versionFilePath);
        }

        public async Task<List<Version>> ReadVersions(string projectId, List<string> versionNames)
        {
            List<Version> versions = new List<Version>();
            
            await Task.Run(() =>
            {
                foreach (var versionName in versionNames)
                {
                    // versionName acts as a search pattern, so a wildcard can match several files
                    // and only the first is taken; a name with no match is skipped.
                    string file = Directory.GetFiles(GetPathToProject(projectId), versionName).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(file))
                        continue;

                    Version version = new Version();
                    try
                    {
                        // A file that fails to deserialize is skipped, so the result can be
                        // shorter than versionNames, and it keeps the order of the names that were
                        // found and read.
                        version = DeserializeFromFile<Version>(file);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    versions.Add(version);
                }
            });
            
            return versions;
        }
        
        public async Task DeleteVersionAsync(string projectId, string versionFileName)
        {
            string versionFilePath = Path.Combine(GetPathToProject(projectId), versionFileName + ".xml");
            if (!File.Exists(versionFilePath)) return;

            await Task.Run(() => File.Delete(versionFilePath));
        }

        public async Task UpdateProjectMetadata(string projectId, string fileName, bool toAdd)
        {
            string projectMetadataPath = Path.Combine(GetPathToProject(projectId), "ProjectMetadata.xml");
            ProjectMetadata projectMetadata = DeserializeFromFile<ProjectMetadata>(projectMetadataPath);
            if (projectMetadata == null) return;
            // Creates the list when it is null after deserialization, so Contains and Add below
            // never run on a null list.
            if (projectMetadata.VersionFileNames == null) projectMetadata.VersionFileNames = new List<string>();
            projectMetadata.Updated = DateTime.Now;

            // Four cases: absent and add appends and saves; present and remove removes and saves;
            // present and add saves only, which refreshes Updated; absent and remove writes
            // nothing, so the Updated stamp set above is discarded. With VersionFileNames ["v1"],
            // adding "v2" saves ["v1","v2"], while removing "v3" leaves the file unchanged.
            var contains = projectMetadata.VersionFileNames.Contains(fileName);
            if (!contains & toAdd)
            {
                projectMetadata.VersionFileNames.Add(fileName);
                await SerializeToFileAsync(projectMetadata, projectMetadataPath);
            }
            else if (contains && !toAdd)
            {
                projectMetadata.VersionFileNames.Remove(fileName);
                await SerializeToFileAsync(projectMetadata, projectMetadataPath);
            }
            else if (contains & toAdd)
            {
                await SerializeToFileAsync(projectMetadata, projectMetadataPath);
            }
        }

        public async Task<bool> WriteDocumentMetadataAsync(DocumentsMetadataCollection documentsMetadataCollection)
        {
            // A null collection or an empty ProjectId returns false, while a missing project
            // folder throws instead.
            if (documentsMetadataCollection == null || string.IsNullOrEmpty(documentsMetadataCollection.ProjectId))
                return false;

            string projectFolderPath = Path.Combine(storageSettings.ProjectDataPath, documentsMetadataCollection.ProjectId);
            if  (!Directory.Exists(projectFolderPath))
                throw new InvalidOperationException("Project folder does not exist. Create project metadata first");

            string filename = Path.Combine(projectFolderPath, "DocumentsMetadataCollection.xml");
            // The whole collection is written each time, replacing any existing
            // DocumentsMetadataCollection.xml.
            await SerializeToFileAsync(documentsMetadataCollection, filename);

            return true;
        }

        public async Task<DocumentsMetadataCollection> ReadDocumentMetadataAsync(string projectId)
        {
            string projectFolderPath = Path.Combine(storageSettings.ProjectDataPath, projectId);
            if  (!Directory.Exists(projectFolderPath))
                throw new InvalidOperationException("Project folder does not exist");
            
            string metadataFilePath = Path.Combine(projectFolderPath, "DocumentsMetadataCollection.xml");

            DocumentsMetadataCollection metadataCollection = null;
            // Deserialization runs on a worker thread; a missing or malformed file throws there,
            // and the exception comes out of this await.
            await Task.Run(() =>
            metadataCollection = DeserializeFromFile<DocumentsMetadataCollection>(metadataFilePath)
            );
            return metadataCollection;
        }

        public async Task<DocumentsMetadataCollection> ReadDocumentMetadataByPathAsync(string folderPath)
        {

            // The folder is taken as a full path rather than resolved from a project id, so this
            // method can read a project outside ProjectDataPath.
            if (!Directory.Exists(folderPath))
                throw new InvalidOperationException(Properties.Resources.FileStorage_ProjectFolderDoesNotExists);

            string metadataFilePath = Path.Combine(folderPath, "DocumentsMetadataCollection.xml");

            DocumentsMetadataCollection metadataCollection = null;
            await Task.Run(() =>
            metadataCollection = DeserializeFromFile<DocumentsMetadataCollection>(metadataFilePath)
            );
            return metadataCollection;
        }

        public async Task UpdateProjectMetadataThumbnailPath(string projectId, string thumbnailPath)
        {

            string projectMetadataPath = Path.Combine(GetPathToProject(projectId), "ProjectMetadata.xml");
            ProjectMetadata projectMetadata = DeserializeFromFile<ProjectMetadata>(projectMetadataPath);
            if (projectMetadata == null) return;

            projectMetadata.Updated = DateTime.Now;
            projectMetadata.ThumbnailPath = thumbnailPath;
            await SerializeToFileAsync(projectMetadata, projectMetadataPath);
        }

        public string GetPathToProject(string projectId)
            => Path.Combine(storageSettings.ProjectDataPath, projectId);

        /// <summary>
        /// Check Metadata Files and get ProjeMetada if all available and correct 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public ProjectMetadata CheckMetadataFilesAndGetProjectMetadata(string path)
        {
            // Any failure inside is caught and turned into null, including First finding no
            // matching file name or a file that fails to deserialize.
            try
            {
                var metadataFiles = Directory.GetFiles(path, "*.xml");
                // All three kinds must be present and readable: project metadata, document
                // metadata and a file whose name contains Version. Only the project metadata is
                // returned, so a folder lacking a version file returns null.
                var projectMetadata = GetData<ProjectMetadata>(metadataFiles);
                if (projectMetadata == null)
                    return null;
                var documentMetadataCollection = GetData<DocumentsMetadataCollection>(metadataFiles);
                if (documentMetadataCollection == null)
                    return null;
                var versionFile = GetData<Version>(metadataFiles);
                if (versionFile == null)
                    return null;
                return projectMetadata;
            }
            catch
            {

            }
            return null;
        }

        public async Task WriteProjectMetadataAsync(ProjectMetadata projectMetadata)
        {
            string projectFolderPath = Path.Combine(storageSettings.ProjectDataPath, projectMetadata.Id);
            // This method requires the folder to exist already and overwrites ProjectMetadata.xml
            // in place; it creates nothing.
            if(!Directory.Exists(projectFolderPath))
                throw new InvalidOperationException(Properties.Resources.FileStorage_ProjectFolderDoesNotExists);
            projectMetadata.Updated = DateTime.Now;

            string filename = Path.Combine(projectFolderPath, "ProjectMetadata.xml");
            await SerializeToFileAsync(projectMetadata, filename);
        }

        private T GetData<T>(string[] files)
            => DeserializeFromFile<T>(files.First(f => Path.GetFileName(f).Contains(typeof(T).Name)));

        private static async Task SerializeToFileAsync<T>(T model, string filePath)
        {
            // Serializing to a side file first means a failure leaves the previous file intact,
            // though the .temp file stays behind.
            var tempPath = $"{filePath}.temp";
            using (var fs = new FileStream(tempPath, FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(T));
                await Task.Run(() => serializer.Serialize(fs, model));
            }

            // The using block has closed the stream before this point, which the move needs. The
            // old file is deleted first because File.Move does not overwrite an existing target.
            if (File.Exists(filePath))
                File.Delete(filePath);

            File.Move(tempPath, filePath);
        }

        private static T DeserializeFromFile<T>(string filePath)
        {
            // FileMode.Open throws on a missing file, and the stream is disposed even when
            // Deserialize throws.
            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(fs);
            }
        }

        private static async Task<List<T>> DeserializeFromFolderAsync<T>(string folderPath)
        {
            var objects = new List<T>();
            var subDirectories = Directory.GetDirectories(folderPath);
            foreach (var directory in subDirectories)
            {
                var files = Directory.GetFiles(directory, "*.xml");
                foreach (var file in files)
                {
                    // This test matches the full path, not only the file name, so a folder name
                    // containing the type name makes every XML file in that folder a candidate.
                    if (!file.Contains(typeof(T).Name))
                        continue;

                    try
                    {
                        // Each file is awaited before the next one starts, so only one task at a
                        // time adds to objects, and the inner catch drops files that fail to open
                        // or parse.
                        await Task.Run(() =>
                        {
                            try
                            {
                                using (var fs = new FileStream(file, FileMode.Open))
                                {
                                    var serializer = new XmlSerializer(typeof(T));
                                    objects.Add((T)serializer.Deserialize(fs));
                                }
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return objects;
        }
    }
}
