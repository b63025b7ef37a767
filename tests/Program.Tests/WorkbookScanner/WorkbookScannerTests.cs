using System;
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
using IxdeLia.WorkbookScanner.Core;
using IxdeLia.WorkbookScanner.Core.Helpers.Implementations;
using IxdeLia.WorkbookScanner.Core.Logging.Interfaces;
using IxdeLia.WorkbookScanner.Core.Search.Implementations;
using Xunit;

namespace Program.Tests.WorkbookScanner
{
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
            var fileSystem = new FileSystem();
            return new WorkbookScannerBl(new NoLogger(), new FileCrawler(new DirectoryOperations(fileSystem)),
                new IxdeLiaWorkbookReader(fileSystem, new OpenXmlReader(new OpenXmlOperations(new SpreadsheetDocumentWrapper()))));
        }

        private static void Workbook(string path, XElement customXml = null, params string[][] hiddenSheetRows)
        {
            using var document = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook(new Sheets());
            var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
            sheetPart.Worksheet = new Worksheet(new SheetData(hiddenSheetRows.Select(cells =>
                new Row(cells.Select(value => new Cell { DataType = CellValues.String, CellValue = new CellValue(value) })))));
            string name = hiddenSheetRows.Length > 0 ? "DS_INTERNAL_DOCUMENT_STORAGE" : "Sheet1";
            workbookPart.Workbook.Sheets.Append(new Sheet { Name = name, SheetId = 1, Id = workbookPart.GetIdOfPart(sheetPart) });
            if (customXml != null)
            {
                var part = workbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                using var stream = part.GetStream();
                customXml.Save(stream);
            }
        }

        private static XElement CustomXml(string name) => new XElement(XName.Get("documents", "http://ixdelia"),
            new XElement("file", new XAttribute("guid", Guid.NewGuid()), new XAttribute("name", name), new XAttribute("path", "C:\\" + name),
                new XAttribute("importedBy", "u"), new XAttribute("importedAt", "2024-01-01T00:00:00"), new XAttribute("compressed", "false"), new XAttribute("type", "pdf")));

        private static string[] Operation(long time, Guid id, string name) => new[] { time.ToString(), "Create", id.ToString(),
            JsonSerializerWrapper.SerializeObject(new DocumentMetadataDao(id, Guid.Empty, name, name, name, StorageType.CustomXml, "u", DateTime.Now, null, false, null, null, "u", null)) };

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void Scan_ListsWorkbooksThatHoldDocuments_FromCustomXmlOrHiddenSheet_AndUnreadableOnesAsInaccessible()
        {
            Workbook(Path.Combine(root, "custom.xlsx"), CustomXml("a.pdf"));
            Workbook(Path.Combine(root, "hidden.xlsx"), null,
                new[] { "100", "u1", "User 1", "1", "200", "u2", "User 2", "1" },
                Operation(1, Guid.NewGuid(), "b.pdf").Concat(Operation(2, Guid.NewGuid(), "c.pdf")).ToArray());
            Workbook(Path.Combine(root, "plain.xlsx"));
            File.WriteAllText(Path.Combine(root, "notes.txt"), "not a workbook");
            File.WriteAllText(Path.Combine(root, "corrupt.xlsx"), "not a zip");
            Workbook(Path.Combine(Directory.CreateDirectory(Path.Combine(root, "sub")).FullName, "inner.xlsm"), CustomXml("d.pdf"));

            var result = Scanner().Scan(root, CancellationToken.None);

            var listed = result.IxdeLiaWorkbooks.Where(w => w.HasDocuments || w.IsWorkbookInaccessible)
                .ToDictionary(w => Path.GetFileName(w.Path), w => (w.IsWorkbookInaccessible, string.Join(",", w.DocumentsMetadata.Select(d => d.Name).OrderBy(n => n))));
            Assert.Equal(4, listed.Count);
            Assert.Equal((false, "a.pdf"), listed["custom.xlsx"]);
            Assert.Equal((false, "b.pdf,c.pdf"), listed["hidden.xlsx"]);
            Assert.Equal((false, "d.pdf"), listed["inner.xlsm"]);
            Assert.True(listed["corrupt.xlsx"].IsWorkbookInaccessible);
            Assert.False(result.MaxDirectoryCountReached);
        }

        [Fact]
        public void Scan_StopsAtTheFolderLimit_AndReportsAMissingFolderAsInaccessible()
        {
            for (int i = 0; i < 300; i++)
            {
                Directory.CreateDirectory(Path.Combine(root, "d" + i));
            }

            Assert.True(Scanner().Scan(root, CancellationToken.None).MaxDirectoryCountReached);

            string missing = Path.Combine(root, "missing");
            Assert.Equal(new[] { missing }, Scanner().Scan(missing, CancellationToken.None).InaccessibleDirectories);
        }
    }
}
