/*
 * Wraps the bounded directory walk into a FileCrawlerResult with three outcomes: a walk of an
 * existing folder, a missing folder reported as its own inaccessible directory, or an all-empty
 * result if anything throws. The search pattern and the directory cap come from Constants, so
 * callers pass only the root and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;
using IxdeLia.WorkbookScanner.Core.Search.Interfaces;
using IxdeLia.WorkbookScanner.Models;
using IxdeLia.WorkbookScanner.Models.Search;

namespace IxdeLia.WorkbookScanner.Core.Search.Implementations
{
    /// <summary>
    /// Finds all Excel files in a given folder.
    /// </summary>
    public class FileCrawler : IFileCrawler
    {
        private IDirectoryOperations DirectoryOperations { get; }

        public FileCrawler(IDirectoryOperations directoryOperations)
        {
            DirectoryOperations = directoryOperations;
        }

        public FileCrawlerResult GetExcelFilePaths(string path, CancellationToken cancellationToken)
        {
            return SearchForFiles(Constants.ExcelFileSearchPattern, path, cancellationToken);
        }

        public FileCrawlerResult SearchForFiles(string searchPattern, string path, CancellationToken cancellationToken)
        {
            // Any exception, including one from the walk itself, becomes an empty result with no
            // directories flagged, so callers cannot tell it apart from an empty folder.
            try
            {
                // For example, a path C:\missing that does not exist yields no files and one
                // inaccessible directory, C:\missing, without walking anything.
                if (DirectoryOperations.IsValidDirectory(path))
                {
                    // Walks at most Constants.MaxDirectoriesToSearch directories, root included; a
                    // cancelled walk returns whatever was collected so far.
                    var safeEnumerateFilesResult = DirectoryOperations.SafeEnumerateFiles(path, searchPattern, Constants.MaxDirectoriesToSearch, cancellationToken);
                    // The hash sets are copied to lists, so each failing directory appears once.
                    return new FileCrawlerResult(
                        path,
                        filePaths: safeEnumerateFilesResult.Files,
                        unauthorizedAccessDirectories: safeEnumerateFilesResult.UnauthorizedAccessDirectories.ToList(),
                        inaccessibleDirectories: safeEnumerateFilesResult.InaccessibleDirectories.ToList(),
                        maxDirectoryCountReached: safeEnumerateFilesResult.MaxDirectoryCountReached
                    );
                }
                else
                {
                    return new FileCrawlerResult(
                        path,
                        filePaths: new List<string>(),
                        unauthorizedAccessDirectories: new List<string>(),
                        inaccessibleDirectories: new List<string>() { path },
                        maxDirectoryCountReached: false
                    );
                }
            }
            catch (Exception)
            {
                // Can't send error messages here because this method is run with a non UI thread.
                // Sending asynchronous messages to the UI thread is not allowed by WPF.
                return new FileCrawlerResult(
                    path,
                    filePaths: new List<string>(),
                    unauthorizedAccessDirectories: new List<string>(),
                    inaccessibleDirectories: new List<string>(),
                    maxDirectoryCountReached: false
                );
            }
        }
    }
}
