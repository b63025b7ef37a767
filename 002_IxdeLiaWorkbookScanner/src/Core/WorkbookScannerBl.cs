/*
 * Runs a scan in two phases: the crawler lists Excel files under the root, then each listed file
 * is read in turn and every non-null workbook is collected. The directory lists and the cap flag
 * pass through from the crawl unchanged, so the result reports both what was found and what could
 * not be searched. Failures are logged as errors and rethrown.
 */
using System;
using System.Threading;
using IxdeLia.WorkbookScanner.Core.Logging.Interfaces;
using IxdeLia.WorkbookScanner.Core.Search.Interfaces;
using IxdeLia.WorkbookScanner.Models.Search;
using ILogger = IxdeLia.WorkbookScanner.Core.Logging.Interfaces.ILogger;

namespace IxdeLia.WorkbookScanner.Core
{
    /// <summary>
    /// Business logic for the Workbook Scanner.
    /// </summary>
    public class WorkbookScannerBl : IWorkbookScannerBl
    {
        private ILogger Logger { get; }
        private IFileCrawler FileCrawler { get; }
        private IIxdeLiaWorkbookReader IxdeLiaWorkbookReader { get; }

        public WorkbookScannerBl(ILogger logger, IFileCrawler fileCrawler, IIxdeLiaWorkbookReader ixdeLiaWorkbookReader)
        {
            Logger = logger;
            FileCrawler = fileCrawler;
            IxdeLiaWorkbookReader = ixdeLiaWorkbookReader;
        }

        public WorkbookScanResult Scan(string path, CancellationToken cancellationToken)
        {
            try
            {
                var fileCrawlerResult = FileCrawler.GetExcelFilePaths(path, cancellationToken);
                var result = new WorkbookScanResult(
                    ixdeLiaWorkbooks: new(),
                    unauthorizedAccessDirectories: fileCrawlerResult.UnauthorizedAccessDirectories,
                    inaccessibleDirectories: fileCrawlerResult.InaccessibleDirectories,
                    maxDirectoryCountReached: fileCrawlerResult.MaxDirectoryCountReached
                );

                // Cancellation is checked before each file, so a cancelled scan returns the
                // workbooks read so far instead of throwing.
                foreach (var filepath in fileCrawlerResult.FilePaths)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    var ixdeLiaWorkbook = IxdeLiaWorkbookReader.ReadFile(filepath);
                    // Null means the extension was not handled; workbooks marked inaccessible or
                    // not IxdeLia are still added.
                    if (ixdeLiaWorkbook != null)
                    {
                        result.IxdeLiaWorkbooks.Add(ixdeLiaWorkbook);
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                var logEntry = new LogEntry(LoggingEventType.Error, e.Message, e);
                Logger.Log(logEntry);
                // The bare throw rethrows with the original stack trace once the entry is logged.
                throw;
            }
        }
    }
}
