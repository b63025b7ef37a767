/*
 * Gathers a folder scan for the main view model: the inspected workbooks, two separate lists of
 * restricted directories, and the directory-limit flag. MainWindowViewModel reads these once per
 * completed scan to choose which popups to show and which rows to list.
 */
using System.Collections.Generic;

namespace IxdeLia.WorkbookScanner.Models.Search
{
    public class WorkbookScanResult
    {
        public List<IxdeLiaWorkbook> IxdeLiaWorkbooks { get; }
        public IEnumerable<string> UnauthorizedAccessDirectories { get; }
        public IEnumerable<string> InaccessibleDirectories { get; }
        public bool MaxDirectoryCountReached { get; }
        public WorkbookScanResult(List<IxdeLiaWorkbook> ixdeLiaWorkbooks, IEnumerable<string> unauthorizedAccessDirectories,
                                    IEnumerable<string> inaccessibleDirectories, bool maxDirectoryCountReached)
        {
            IxdeLiaWorkbooks = ixdeLiaWorkbooks;
            UnauthorizedAccessDirectories = unauthorizedAccessDirectories;
            InaccessibleDirectories = inaccessibleDirectories;
            MaxDirectoryCountReached = maxDirectoryCountReached;
        }
    }
}
