/*
 * Opens a file in the program the shell associates with it, as a separate process.
 */
using System.Diagnostics;
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;

namespace IxdeLia.WorkbookScanner.Core.Helpers.Implementations
{
    public class FileSystemWorkbook : IWorkbook
    {
        public void OpenInNewWindow(string filename)
        {
            // UseShellExecute lets a document path start its associated program.
            Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
        }
    }
}
