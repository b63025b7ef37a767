using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;
using IxdeLia.WorkbookScanner.Models.Helpers;

namespace IxdeLia.WorkbookScanner.Core.Helpers.Implementations
{
    /// <summary>
    /// Some helper methods for directories.
    /// </summary>
    public class DirectoryOperations : IDirectoryOperations
    {
        private IFileSystem FileSystem { get; }

        public DirectoryOperations(IFileSystem fileSystem)
        {
            FileSystem = fileSystem;
        }

        /// <summary>
        /// Checks if a given path/string is an exsisting directory.
        /// </summary>
        /// <param name="path">Path to be valdiated.</param>
        /// <returns>True if it is an exsisting directory.</returns>
        public bool IsValidDirectory(string path)
        {
            return FileSystem.Directory.Exists(path);
        }

        /// <summary>
        /// Safely search for files in a root directory, ignoring subdirectories with access restrictions.
        /// </summary>
        /// <param name="path">Root directory to start searching.</param>
        /// <param name="searchPattern">Search pattern to use while searching for files.</param>
        /// <param name="maxDirectoryCount">Maximum number of directories to search.</param>
        /// <param name="cancellationToken">To cancel the search.</param>
        /// <returns>List of file paths, Hashset of Unauthorized directories encounter, Hashset of Inaccessible directories encounter, 
        /// flag for max diretory count reached.</returns>
        public SafeEnumerateFilesResult SafeEnumerateFiles(string path, string searchPattern, int maxDirectoryCount, CancellationToken cancellationToken)
        {
            // Files keeps discovery order and folder sets hold each path once; the caller turns
            // the sets into lists.
            var result = new SafeEnumerateFilesResult();
            // Used as a stack: taking from the end makes the walk depth-first, so the last
            // subdirectory listed is searched first.
            var queue = new List<string>() { path };

            int totalDirectoryCount = 0;
            while (queue.Any())
            {
                var currentDirectory = queue.Last();
                queue.RemoveAt(queue.Count - 1);

                // A cancelled search returns the partial result with MaxDirectoryCountReached
                // still false.
                if (cancellationToken.IsCancellationRequested)
                {
                    return result;
                }

                // If total directory count is reached, we'll stop crawling.
                totalDirectoryCount++;
                // The root counts as one. With a limit of 300, folders 1 to 300 are searched, and
                // taking a 301st sets the flag.
                if (totalDirectoryCount > maxDirectoryCount)
                {
                    result.MaxDirectoryCountReached = true;
                    return result;
                }

                try
                {
                    // Both enumerations are lazy and AddRange runs them here, so their exceptions
                    // are caught below. Files already added stay if the subdirectory listing then
                    // fails.
                    var newFiles = FileSystem.Directory.EnumerateFiles(currentDirectory, searchPattern);
                    result.Files.AddRange(newFiles);

                    var directories = FileSystem.Directory.EnumerateDirectories(currentDirectory);
                    queue.AddRange(directories);
                }
                catch (UnauthorizedAccessException)
                {
                    result.UnauthorizedAccessDirectories.Add(currentDirectory);
                }
                catch (Exception)
                {
                    result.InaccessibleDirectories.Add(currentDirectory);
                }
            }

            return result;
        }
    }
}
