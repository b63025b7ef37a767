/*
 * Opens a workbook file; FileSystemWorkbook hands it to the shell.
 */
namespace IxdeLia.WorkbookScanner.Core.Helpers.Interfaces
{
    public interface IWorkbook
    {
        void OpenInNewWindow(string filename);
    }
}
