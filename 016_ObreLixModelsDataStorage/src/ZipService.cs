/*
 * Performs zip export and import, folder moves, deletes and existence checks with System.IO,
 * building target paths from the roots in IFileStorageSettings. Import and rename place folders
 * under ProjectDataPath, while the existence check looks under ProjectPath. Every method catches
 * all exceptions. Failures come back as false or an empty string, except in the existence check,
 * which answers true.
 */
using ObreLix.Models.DataStorage.Interfaces;
using System;
using System.Threading.Tasks;

namespace ObreLix.Models.DataStorage
{
    public class ZipService : IZipService
    {
        private readonly IFileStorageSettings storageSettings;

        public ZipService(IFileStorageSettings _storageSettings)
        {
            storageSettings = _storageSettings;
        }

        public bool ExportToZip(string path, string destinationPath)
        {
            try
            {
                // ZipFile.CreateFromDirectory throws if the destination file exists, so any older
                // archive is removed first.
                if(System.IO.File.Exists(destinationPath))
                {
                    System.IO.File.Delete(destinationPath);
                }
                System.IO.Compression.ZipFile.CreateFromDirectory(path, destinationPath);
                return true;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        public string ImportFromZip(string sourcePath, string projectName, bool toHiddenFolder = false)
        {
            try
            {
                // For example, projectName "P1" extracts to folder P1 inside ProjectDataPath, and
                // that path is returned.
                var destinationPath = System.IO.Path.Combine(storageSettings.ProjectDataPath, projectName);
                System.IO.Compression.ZipFile.ExtractToDirectory(sourcePath, destinationPath);
                if(toHiddenFolder)
                {
                    var dInfo = new System.IO.DirectoryInfo(destinationPath);
                    // Assigning Attributes replaces all existing flags with just Directory and
                    // Hidden.
                    dInfo.Attributes = System.IO.FileAttributes.Directory | System.IO.FileAttributes.Hidden;
                }
                return destinationPath;
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }

        public async Task<string> RenameFolder(string sourceFolder, string projectId, bool toHiddenFolder, bool removeTargetFolderIfExists = false)
        {
            // Runs the delete and move on a thread-pool thread, so the caller is not blocked.
            return await Task.Run(() =>
            {
                try
                {
                    var destinationPath = System.IO.Path.Combine(storageSettings.ProjectDataPath, projectId);
                    // Directory.Move throws when the destination exists, so without this flag an
                    // existing target ends in an empty-string result.
                    if(removeTargetFolderIfExists && System.IO.Directory.Exists(destinationPath))
                    {
                        System.IO.Directory.Delete(destinationPath, true);
                    }
                    System.IO.Directory.Move(sourceFolder, destinationPath);
                    if (toHiddenFolder)
                    {
                        var dInfo = new System.IO.DirectoryInfo(destinationPath);
                        dInfo.Attributes = System.IO.FileAttributes.Directory | System.IO.FileAttributes.Hidden;
                    }
                    return destinationPath;
                }
                catch (Exception e)
                {
                    return string.Empty;
                }
            });
        }

        public bool DeleteFolder(string path)
        {
            try
            {
                // Deletes recursively; a missing folder or a locked file makes it return false.
                System.IO.Directory.Delete(path, true);
                return true;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        public bool IsImportDirectoryExisting(string projectId)
        {
            try
            {
                if (System.IO.Directory.Exists(System.IO.Path.Combine(storageSettings.ProjectPath, projectId)))
                {
                    return true;
                }
                return false;
            }
            catch(Exception e)
            {
                // An error during the check is reported as an existing directory, so callers see
                // true rather than false.
                return true;
            }
        }
    }
}
