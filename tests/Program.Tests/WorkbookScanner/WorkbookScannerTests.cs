using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.OpenXml.Implementations;
using IxdeLia.Serialization.Json;
using IxdeLia.Storage.Sheets;
using IxdeLia.WorkbookScanner.Core;
using IxdeLia.WorkbookScanner.Core.Helpers.Implementations;
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;
using IxdeLia.WorkbookScanner.Core.Logging.Interfaces;
using IxdeLia.WorkbookScanner.Core.Search.Implementations;
using IxdeLia.WorkbookScanner.Properties;
using IxdeLia.WorkbookScanner.ViewModels;
using Xunit;

namespace Program.Tests.WorkbookScanner
{
    /// <summary>
    /// Each test gets its own temp root, which is removed with all its contents in Dispose.
    /// </summary>
    public class WorkbookScannerTests : IDisposable
    {
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "scan-" + Guid.NewGuid())).FullName;

        private sealed class NoLogger : ILogger
        {
            public void Log(LogEntry entry)
            {
            }
        }

        /// <summary>The scanner as App registers it, over the real file system.</summary>
        private static WorkbookScannerBl Scanner()
        {
            // The real file system, so the scanner reads the files written under root.
            var fileSystem = new FileSystem();
            return new WorkbookScannerBl(new NoLogger(), new FileCrawler(new DirectoryOperations(fileSystem)),
                new IxdeLiaWorkbookReader(fileSystem, new OpenXmlReader(new OpenXmlOperations(new SpreadsheetDocumentWrapper()))));
        }

        /// <summary>
        /// Writes a workbook with one sheet. When rows are given, the sheet is given the
        /// document-storage name and holds them; otherwise it is an empty Sheet1. A custom XML part
        /// is added only when customXml is passed.
        /// </summary>
        private static void Workbook(string path, XElement customXml = null, params string[][] hiddenSheetRows)
        {
            using var document = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook(new Sheets());
            var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
            // As Excel writes it: cells carry their reference and empty (null) ones are left out.
            sheetPart.Worksheet = new Worksheet(new SheetData(hiddenSheetRows.Select((cells, row) => new Row(cells.Select((value, column) => value == null ? null
                : new Cell { CellReference = StorageSheetsHelper.ColumnNumberToColumnName(column) + (row + 1), DataType = CellValues.String, CellValue = new CellValue(value) }).Where(cell => cell != null)))));
            string name = hiddenSheetRows.Length > 0 ? "DS_INTERNAL_DOCUMENT_STORAGE" : "Sheet1";
            workbookPart.Workbook.Sheets.Append(new Sheet { Name = name, SheetId = 1, Id = workbookPart.GetIdOfPart(sheetPart) });
            if (customXml != null)
            {
                var part = workbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                using var stream = part.GetStream();
                customXml.Save(stream);
            }
        }

        /// <summary>
        /// One file entry under the documents root in its namespace.
        /// </summary>
        private static XElement CustomXml(string name) => new XElement(XName.Get("documents", "http://ixdelia"),
            new XElement("file", new XAttribute("guid", Guid.NewGuid()), new XAttribute("name", name), new XAttribute("path", "C:\\" + name),
                new XAttribute("importedBy", "u"), new XAttribute("importedAt", "2024-01-01T00:00:00"), new XAttribute("compressed", "false"), new XAttribute("type", "pdf")));

        /// <summary>
        /// Four cells per operation: time, action, id and the serialized metadata. Two of them side
        /// by side fill one eight-cell row.
        /// </summary>
        private static string[] Operation(long time, Guid id, string name) => new[] { time.ToString(), "Create", id.ToString(),
            JsonSerializerWrapper.SerializeObject(new DocumentMetadataDao(id, Guid.Empty, name, name, name, StorageType.CustomXml, "u", DateTime.Now, null, false, null, null, "u", null)) };

        /// <summary>Records what the view model asks the windows to show.</summary>
        private sealed class Windows : IWindowService
        {
            public readonly List<string> Shown = new();
            public bool Cancel;

            /// <summary>
            /// Returns no handler. With Cancel set, the cancel callback fires at once, as if the
            /// user pressed cancel as the popup opened.
            /// </summary>
            public WindowHandler CreateModalProgressWindow(string title, string message, Action afterCancelAction)
            {
                Shown.Add(title);
                if (Cancel)
                {
                    afterCancelAction();
                }

                return null;
            }

            public void ShowMessageBox(string title, string message) => Shown.Add(title);

            public void ShowAccessRestrictedPopUp(string restrictedFolders) => Shown.Add(restrictedFolders);
        }

        private sealed class OpenedWorkbooks : IWorkbook
        {
            public readonly List<string> Opened = new();

            public void OpenInNewWindow(string filename)
            {
                // The attempt is recorded before the throw, so a failed open still counts.
                Opened.Add(filename);
                if (!File.Exists(filename))
                {
                    throw new FileNotFoundException(filename);
                }
            }
        }

        private static MainWindowViewModel ScanWith(string folder, Windows windows, IWorkbook workbook = null)
        {
            var viewModel = new MainWindowViewModel(Scanner(), windows, workbook ?? new OpenedWorkbooks());
            // Scanning stays disabled until a folder is chosen.
            Assert.False(viewModel.ScanFolderCommand.CanExecute(null));
            viewModel.SelectedFolder = folder;
            Assert.True(viewModel.ScanFolderCommand.CanExecute(null));
            // Blocks on the async command so the asserts see the finished scan.
            viewModel.ScanFolderCommand.ExecuteAsync(null).GetAwaiter().GetResult();
            return viewModel;
        }

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void Scan_ListsWorkbooksThatHoldDocuments_PermanentFromCustomXmlOrHiddenSheet_UnknownWhenUnreadable()
        {
            Workbook(Path.Combine(root, "custom.xlsx"), CustomXml("a.pdf"));
            Workbook(Path.Combine(root, "hidden.xlsx"), null,
                new[] { "100", "u1", "User 1", "1", "200", "u2", "User 2", "1" },
                Operation(1, Guid.NewGuid(), "b.pdf").Concat(Operation(2, Guid.NewGuid(), "c.pdf")).ToArray());
            // A workbook with no documents: absent from the grid, yet returned by Scan with an
            // empty list.
            Workbook(Path.Combine(root, "plain.xlsx"));
            // Not a workbook, so it is never listed.
            File.WriteAllText(Path.Combine(root, "notes.txt"), "not a workbook");
            // An .xlsx that cannot be opened is listed with Unknown retention.
            File.WriteAllText(Path.Combine(root, "corrupt.xlsx"), "not a zip");
            string sub = Directory.CreateDirectory(Path.Combine(root, "sub")).FullName;
            Workbook(Path.Combine(sub, "inner.xlsm"), CustomXml("d.pdf"));
            var windows = new Windows();

            var viewModel = ScanWith(root, windows);

            Assert.True(viewModel.ShowGrid);
            Assert.Equal(root, viewModel.ScannedFolder);
            // Only the progress popup appears; no message box follows.
            Assert.Equal(new[] { Resources.ScanningProgressPopupTitle }, windows.Shown);
            // Sorted by name so the check does not depend on crawl order.
            Assert.Equal(new[] { ("corrupt.xlsx", root, RetentionType.Unknown), ("custom.xlsx", root, RetentionType.Permanent),
                    ("hidden.xlsx", root, RetentionType.Permanent), ("inner.xlsm", sub, RetentionType.Permanent) },
                viewModel.Workbooks.Select(w => (w.Name, w.Path, w.RetentionType)).OrderBy(w => w.Name));
            var documents = Scanner().Scan(root, CancellationToken.None).IxdeLiaWorkbooks
                .ToDictionary(w => Path.GetFileName(w.Path), w => string.Join(",", w.DocumentsMetadata.Select(d => d.Name).OrderBy(n => n)));
            Assert.Equal(("a.pdf", "b.pdf,c.pdf", "d.pdf", ""), (documents["custom.xlsx"], documents["hidden.xlsx"], documents["inner.xlsm"], documents["plain.xlsx"]));
        }

        [Fact]
        public void Scan_ReadsATwoUserHiddenSheet_WhereTheSecondUserHasMoreRows()
        {
            Workbook(Path.Combine(root, "hidden.xlsx"), null,
                new[] { "100", "u1", "User 1", "1", "200", "u2", "User 2", "2" },
                Operation(1, Guid.NewGuid(), "a.pdf").Concat(Operation(2, Guid.NewGuid(), "b.pdf")).ToArray(),
                new string[4].Concat(Operation(3, Guid.NewGuid(), "c.pdf")).ToArray());

            var workbook = Scanner().Scan(root, CancellationToken.None).IxdeLiaWorkbooks.Single();

            Assert.Equal(new[] { "a.pdf", "b.pdf", "c.pdf" }, workbook.DocumentsMetadata.Select(d => d.Name).OrderBy(n => n));
        }

        [Fact]
        public void Scan_CancelledOnThePopup_EndsWithoutResults_AndTheNextScanRuns()
        {
            Workbook(Path.Combine(root, "custom.xlsx"), CustomXml("a.pdf"));
            var windows = new Windows { Cancel = true };

            var viewModel = ScanWith(root, windows);
            // A cancelled scan shows no grid.
            Assert.False(viewModel.ShowGrid);

            windows.Cancel = false;
            // The next scan runs normally, so the earlier cancel does not carry over.
            viewModel.ScanFolderCommand.ExecuteAsync(null).GetAwaiter().GetResult();
            Assert.Equal("custom.xlsx", viewModel.Workbooks.Single().Name);
        }

        [Fact]
        public void Scan_StopsAtTheFolderLimit_AndReportsAMissingFolderAsRestricted()
        {
            // 300 subfolders, more than the scanner's folder limit.
            for (int i = 0; i < 300; i++)
            {
                Directory.CreateDirectory(Path.Combine(root, "d" + i));
            }

            var windows = new Windows();
            ScanWith(root, windows);
            Assert.Equal(Resources.FolderNumberExceededLimitTitle, windows.Shown.Last());

            string missing = Path.Combine(root, "missing");
            windows.Shown.Clear();
            // A folder that does not exist yields no workbooks, and its path is shown in the
            // restricted popup.
            Assert.Empty(ScanWith(missing, windows).Workbooks);
            Assert.Equal(missing, windows.Shown.Last());
        }

        [Fact]
        public void Open_OpensTheRowsFile_AndShowsTheCannotOpenBoxWhenItFails()
        {
            Workbook(Path.Combine(root, "custom.xlsx"), CustomXml("a.pdf"));
            var windows = new Windows();
            var opened = new OpenedWorkbooks();
            var row = ScanWith(root, windows, opened).Workbooks.Single();

            row.OpenCommand.Execute(null);
            // Deleted between the two opens, so the second open throws.
            File.Delete(Path.Combine(root, "custom.xlsx"));
            row.OpenCommand.Execute(null);

            Assert.Equal(new[] { Path.Combine(root, "custom.xlsx"), Path.Combine(root, "custom.xlsx") }, opened.Opened);
            Assert.Equal(Resources.CannotOpenWorkbookTitle, windows.Shown.Last());
            // The progress popup plus the cannot-open box; the first, successful open showed
            // nothing.
            Assert.Equal(2, windows.Shown.Count);
        }
    }
}
