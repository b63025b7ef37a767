/*
 * Tests OpenXmlOperations against a real workbook on disk. The constructor builds a fresh
 * temporary .xlsx for each test with two sheets: "Data", holding a shared string, a number and a
 * second row, and a sheet named DS_INTERNAL_DOCUMENT_STORAGE. Dispose deletes the file afterwards.
 * The tests read sheet values into a 1-based object array, add, find and remove custom XML parts
 * by namespace, remove a sheet by name, and check that an unparsable custom XML part makes the
 * lookup throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using IxdeLia.OpenXml.Implementations;
using Xunit;

namespace Program.Tests.Base
{
    public class OpenXmlOperationsTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each test instance its own file, because xUnit builds a new instance of
        /// the class for every test.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        private readonly OpenXmlOperations operations = new OpenXmlOperations(new SpreadsheetDocumentWrapper());

        public OpenXmlOperationsTests()
        {
            // The using declaration disposes the document when the constructor ends, which saves
            // and closes the package so the operations can open the path themselves.
            using var document = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook(new Sheets());
            var strings = workbookPart.AddNewPart<SharedStringTablePart>();
            // Entry 0 of the string table is "hello". A1 below is typed SharedString with value
            // "0", so the reader must resolve it to "hello" rather than return "0".
            strings.SharedStringTable = new SharedStringTable(new SharedStringItem(new Text("hello")));
            AddSheet(workbookPart, "Data", 1, new Row(
                new Cell { CellReference = "A1", DataType = CellValues.SharedString, CellValue = new CellValue("0") },
                new Cell { CellReference = "B1", CellValue = new CellValue("42") }),
                new Row(new Cell { CellReference = "A2", CellValue = new CellValue("7") }));
            // This second sheet is the one RemoveSheetsByName deletes later, while "Data" must
            // survive.
            AddSheet(workbookPart, "DS_INTERNAL_DOCUMENT_STORAGE", 2, new Row(new Cell { CellReference = "A1", CellValue = new CellValue("1") }));
        }

        private static void AddSheet(WorkbookPart workbookPart, string name, uint id, params Row[] rows)
        {
            var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
            sheetPart.Worksheet = new Worksheet(new SheetData(rows));
            // The Sheet entry links the name to its part through the relationship id from
            // GetIdOfPart, which is how a sheet is later found by name.
            workbookPart.Workbook.Sheets.Append(new Sheet { Name = name, SheetId = id, Id = workbookPart.GetIdOfPart(sheetPart) });
        }

        public void Dispose() => File.Delete(path);

        [Fact]
        public void SheetData_IsReadFromOneBasedCells_AndAMissingSheetGivesNull()
        {
            object[,] data = operations.GetSpecificSheetData(path, "Data");

            // A1 lands at [1,1], B1 at [1,2] and A2 at [2,1]. B2 was never written, so its slot is
            // null.
            Assert.Equal(("hello", "42", "7"), (data[1, 1], data[1, 2], data[2, 1]));
            Assert.Null(data[2, 2]);
            Assert.Null(operations.GetSpecificSheetData(path, "Missing"));
        }

        [Fact]
        public void CustomXml_IsAddedFoundByNamespaceAndRemoved_AndSheetsAreRemovedByName()
        {
            XNamespace ns = "http://ixdelia";
            operations.AddCustomXml(path, new XElement(ns + "ixdelia", new XAttribute("revision", "3")));

            Assert.Equal("3", operations.GetSpecificCustomXml(path, "http://ixdelia").Attribute("revision").Value);
            Assert.Null(operations.GetSpecificCustomXml(path, "http://other"));

            operations.RemoveCustomXml(path, "http://ixdelia");
            // The check at the end of the test shows the worksheet part itself is gone, not only
            // its entry in Sheets.
            operations.RemoveSheetsByName(path, new List<string> { "DS_INTERNAL_DOCUMENT_STORAGE" });

            Assert.Null(operations.GetSpecificCustomXml(path, "http://ixdelia"));
            Assert.Null(operations.GetSpecificSheetData(path, "DS_INTERNAL_DOCUMENT_STORAGE"));
            Assert.NotNull(operations.GetSpecificSheetData(path, "Data"));
            using var document = SpreadsheetDocument.Open(path, false);
            Assert.Single(document.WorkbookPart.WorksheetParts);
        }

        [Fact]
        public void CustomXml_ThatCannotBeParsed_Throws()
        {
            // The using block saves the package before the lookup opens it. The lookup must parse
            // the "<broken" part to learn its namespace, and that failure is expected to surface
            // as InvalidOperationException.
            using (var document = SpreadsheetDocument.Open(path, true))
            {
                var part = document.WorkbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                using var writer = new StreamWriter(part.GetStream());
                writer.Write("<broken");
            }

            Assert.Throws<InvalidOperationException>(() => operations.GetSpecificCustomXml(path, "http://ixdelia"));
        }
    }
}
