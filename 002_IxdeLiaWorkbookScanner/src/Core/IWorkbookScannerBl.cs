using System.Threading;
using IxdeLia.WorkbookScanner.Models.Search;

namespace IxdeLia.WorkbookScanner.Core
{
    /// <summary>
    /// Interface for Workbook Scanner.
    /// Business logic for the Workbook Scanner.
    /// </summary>
    public interface IWorkbookScannerBl
    {
        /// <summary>
        /// Reads through the specified folder and all of its subfolders to search for Excel files.
        /// Opens each file that is found and checks if it contains data saved by IxdeLia.
        /// For workbooks that do contain IxdeLia content, add them to a list and return it.
        /// Returns the list after all files encountered under the supplied folder path have been checked.
        /// </summary>
        /// <param name="path">Path of folder to begin search in.</param>
        /// <returns>A list of IxdeLia workbooks found in the folder and its subfolders.</returns>
        WorkbookScanResult Scan(string path, CancellationToken cancellationToken);
    }
}
