/*
 * Exports a folder to a zip, imports a zip into a named project folder, optionally hidden, and
 * moves, deletes or checks project folders.
 */
using System.Threading.Tasks;

namespace ObreLix.Models.DataStorage.Interfaces
{
    public interface IZipService
    {
        bool ExportToZip(string path, string destinationPath);

        string ImportFromZip(string sourcePath, string projectName, bool toHiddenFolder = false);

        Task<string> RenameFolder(string sourceFolder, string projectId, bool toHiddenFolder, bool removeTargetFolderIfExists = false);

        bool DeleteFolder(string path);

        bool IsImportDirectoryExisting(string projectId);
    }
}
