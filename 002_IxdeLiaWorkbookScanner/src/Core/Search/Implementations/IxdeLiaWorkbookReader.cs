/*
 * Routes a file to a reader by its extension: only extensions in OpenXmlFileExtensions go to the
 * injected OpenXml reader, and any other file gives null, which WorkbookScannerBl skips.
 */
using System.IO.Abstractions;
using static IxdeLia.OpenXml.Constants;
using IxdeLia.OpenXml.Interfaces;
using IxdeLia.WorkbookScanner.Core.Logging.Interfaces;
using IxdeLia.WorkbookScanner.Core.Search.Interfaces;
using IxdeLia.WorkbookScanner.Models.Search;
using ILogger = IxdeLia.WorkbookScanner.Core.Logging.Interfaces.ILogger;

namespace IxdeLia.WorkbookScanner.Core.Search.Implementations
{
    /// <summary>
    /// Entry point to read a IxdeLia workbook.
    /// This class will call the appropriate workbook reader based on the file extension.
    /// </summary>
    public class IxdeLiaWorkbookReader : IIxdeLiaWorkbookReader
    {
        private IFileSystem FileSystem { get; }
        private IWorkbookReader OpenXmlReader { get; }

        public IxdeLiaWorkbookReader(IFileSystem fileSystem, IWorkbookReader openXmlReader)
        {
            FileSystem = fileSystem;
            OpenXmlReader = openXmlReader;
        }

        public IxdeLiaWorkbook ReadFile(string path)
        {
            IxdeLiaWorkbook ixdeLiaWorkbook = null;
            // GetExtension keeps the leading dot, so report.xlsx gives .xlsx, the form checked
            // against the set.
            var fileExtension = FileSystem.Path.GetExtension(path);

            if (OpenXmlFileExtensions.Contains(fileExtension))
            {
                ixdeLiaWorkbook = OpenXmlReader.Read(path);
            }

            // Null here means the file was not read at all, unlike a workbook marked as not
            // IxdeLia.
            return ixdeLiaWorkbook;
        }
    }
}
