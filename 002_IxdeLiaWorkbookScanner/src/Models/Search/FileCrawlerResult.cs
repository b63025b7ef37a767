/*
 * An immutable record of one directory crawl: the root that was scanned, the file paths found, the
 * directories that could not be entered, and a flag for reaching a maximum directory count. The
 * lists are stored by reference, so later changes by the caller show through.
 */
using System.Collections.Generic;

namespace IxdeLia.WorkbookScanner.Models.Search
{
    public class FileCrawlerResult
    {
        public string ScanPath { get; }
        /// <summary>
        /// List.Contains uses ordinal, case-sensitive equality, so the root counts as unauthorized
        /// only if it was stored in exactly the same spelling.
        /// </summary>
        public bool ScanPathUnauthorizedAccess => UnauthorizedAccessDirectories.Contains(ScanPath);
        public List<string> FilePaths { get; }
        public List<string> UnauthorizedAccessDirectories { get; }
        public List<string> InaccessibleDirectories { get; }
        public bool MaxDirectoryCountReached { get; }

        public FileCrawlerResult(string scanPath, List<string> filePaths, List<string> unauthorizedAccessDirectories, List<string> inaccessibleDirectories, bool maxDirectoryCountReached = false)
        {
            ScanPath = scanPath;
            FilePaths = filePaths;
            UnauthorizedAccessDirectories = unauthorizedAccessDirectories;
            InaccessibleDirectories = inaccessibleDirectories;
            MaxDirectoryCountReached = maxDirectoryCountReached;
        }
    }
}
