/*
 * Reads one file; IxdeLiaWorkbookReader returns null for unhandled extensions.
 */
using IxdeLia.WorkbookScanner.Models.Search;

namespace IxdeLia.WorkbookScanner.Core.Search.Interfaces
{
    public interface IIxdeLiaWorkbookReader
    {
        IxdeLiaWorkbook ReadFile(string path);
    }
}
