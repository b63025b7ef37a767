/*
 * Directory checks and the bounded file search that FileCrawler uses, implemented by
 * DirectoryOperations over an IFileSystem.
 */
using System.Threading;
using IxdeLia.WorkbookScanner.Models.Helpers;

namespace IxdeLia.WorkbookScanner.Core.Helpers.Interfaces
{
    public interface IDirectoryOperations
    {
        bool IsValidDirectory(string path);
        SafeEnumerateFilesResult SafeEnumerateFiles(string path, string searchPattern, int maxDirectoryCount, CancellationToken cancellationToken);
    }
}
