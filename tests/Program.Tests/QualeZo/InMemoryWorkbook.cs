using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IxdeLia.Domain.Models.DataStorage;
using IxdeLia.Storage.Sheets;
using Microsoft.Office.Interop.Excel;

namespace Program.Tests.QualeZoTests
{
    /// <summary>
    /// A workbook held in memory: hidden sheets are grids of cells addressed like "B3" or "A2:D4",
    /// read back as Excel's one-based value arrays.
    /// </summary>
    internal sealed class InMemoryWorkbook : IWorkbookWrapper, ICheckApplicationReady
    {
        private readonly Dictionary<string, InMemorySheet> sheets = new();

        /// <summary>
        /// These always report a ready workbook with an unprotected structure and every hidden
        /// sheet present.
        /// </summary>
        public bool IsProtectedStructure => false;
        public bool IsApplicationReady() => true;
        public bool WorksheetExists(string name) => sheets.ContainsKey(name);
        public bool AllHiddenSheetsExist() => true;
        /// <summary>
        /// Returns null for an unknown name; only GetOrCreateWorksheet adds a sheet.
        /// </summary>
        public IWorksheetWrapper GetWorksheetByName(string name) => sheets.GetValueOrDefault(name);
        public Task<IWorksheetWrapper> GetOrCreateWorksheetAsync(string worksheetName, bool hide) => Task.FromResult(GetOrCreateWorksheet(worksheetName, hide));

        public IWorksheetWrapper GetOrCreateWorksheet(string worksheetName, bool hide)
        {
            // The lock keeps one sheet per name when callers race. The hide flag is ignored.
            lock (sheets)
            {
                if (!sheets.TryGetValue(worksheetName, out InMemorySheet sheet))
                {
                    sheets[worksheetName] = sheet = new InMemorySheet();
                }
                return sheet;
            }
        }

        /// <summary>
        /// The path is fixed and the save methods do nothing. Custom XML is never stored: setting
        /// and deleting return false, and reading returns null.
        /// </summary>
        public string GetWorkbookPath(bool tryToConvertToLocalPaths = true) => "/tmp";
        public string GetWorkbookName() => "book.xlsx";
        public string GetWorkbookFullName(bool tryToConvertToLocalPaths = true) => "/tmp/book.xlsx";
        public void Save() { }
        public void SaveAs(string fullFilePath) { }
        public void SaveCopyAs(string fullFilePath) { }
        public bool SetCustomXML(string xml, string namespaceToClear) => false;
        public bool DeleteCustomXMLInSpecificNamespace(string namespaceToClear) => false;
        public string GetCustomXML(string customXmlNamespace) => null;

        private sealed class InMemorySheet : IWorksheetWrapper
        {
            private readonly Dictionary<(int Row, int Column), object> cells = new();

            /// <summary>
            /// No Interop worksheet backs this sheet.
            /// </summary>
            public Worksheet Worksheet => null;

            public object[,] WriteToRange(string rangeAddress, RangeData rangeData)
            {
                // Only the top-left cell of the address is read, so "A2:D4" starts at A2 and the
                // data's size sets the extent. An address that does not start with upper-case
                // letters and digits leaves the groups empty, and int.Parse throws.
                Match start = Regex.Match(rangeAddress, "^([A-Z]+)([0-9]+)");
                // Letters count in base 26 with A = 1: "AB" gives 1 * 26 + 2 = 28.
                int column = start.Groups[1].Value.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1), row = int.Parse(start.Groups[2].Value);
                lock (cells)
                {
                    // The data array must be one-based, as the loops index from 1 up to each
                    // length. Writing 2 by 3 values at "B3" fills rows 3 to 4 and columns 2 to 4.
                    for (int r = 1; r <= rangeData.Data.GetLength(0); r++)
                    {
                        for (int c = 1; c <= rangeData.Data.GetLength(1); c++)
                        {
                            cells[(row + r - 1, column + c - 1)] = rangeData.Data[r, c];
                        }
                    }
                }
                return rangeData.Data;
            }

            public Task WriteToRangeAsync(string rangeAddress, RangeData rangeData)
            {
                WriteToRange(rangeAddress, rangeData);
                return Task.CompletedTask;
            }

            public object[,] GetDataForWorksheet()
            {
                lock (cells)
                {
                    // An empty sheet yields null, not an empty array.
                    if (cells.Count == 0)
                    {
                        return null;
                    }
                    // The array always starts at A1 and is sized to the highest row and column
                    // written. A single write at "B3" gives 3 by 2 with only [3, 2] set.
                    var data = StorageSheetsHelper.OneBased2DArray(cells.Keys.Max(k => k.Row), cells.Keys.Max(k => k.Column));
                    foreach (var cell in cells)
                    {
                        data[cell.Key.Row, cell.Key.Column] = cell.Value;
                    }
                    return data;
                }
            }

            public Task<object[,]> GetDataForWorksheetAsync(CancellationToken cancellationToken) => Task.FromResult(GetDataForWorksheet());
            /// <summary>
            /// Code that needs a range object cannot run against this workbook.
            /// </summary>
            public IRangeWrapper GetRangeForAddress(string address) => throw new NotSupportedException();
            public void ClearContent() => cells.Clear();
            public void Dispose() { }
        }
    }
}
