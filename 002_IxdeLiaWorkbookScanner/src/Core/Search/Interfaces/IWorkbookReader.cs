/*
 * Reads one workbook file into an IxdeLiaWorkbook; OpenXmlReader implements it.
 */
using IxdeLia.WorkbookScanner.Models.Search;

namespace IxdeLia.WorkbookScanner.Core.Search.Interfaces
{
    public interface IWorkbookReader
    {
        IxdeLiaWorkbook Read(string path);
    }
}
