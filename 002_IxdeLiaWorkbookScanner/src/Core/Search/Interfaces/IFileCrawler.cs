/*
 * File search contract; in FileCrawler, GetExcelFilePaths is SearchForFiles with the Excel
 * pattern.
 */
using System.Threading;
using IxdeLia.WorkbookScanner.Models.Search;

namespace IxdeLia.WorkbookScanner.Core.Search.Interfaces
{
    public interface IFileCrawler
    {
        FileCrawlerResult GetExcelFilePaths(string path, CancellationToken cancellationToken);
        FileCrawlerResult SearchForFiles(string searchPattern, string path, CancellationToken cancellationToken);
    }
}
