// Stand-in for DevExpress.Spreadsheet (Workbook.LoadDocument, Worksheets, GetExistingCells().DisplayText, ActiveView,
// PrintOptions, BeforePrintSheet, ExportToPdf) that 006 calls. Workbooks (xlsx, xlsm) are read through
// DocumentFormat.OpenXml; each printed sheet's cell texts are laid out as a grid on PDF pages.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace DevExpress.Spreadsheet
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// How cells holding an error are printed: as they show, or as "--".
    /// </summary>
    public enum ErrorsPrintMode
    {
        Displayed,
        Dash
    }

    public delegate void BeforePrintSheetEventHandler(object sender, BeforePrintSheetEventArgs e);

    public class BeforePrintSheetEventArgs : CancelEventArgs
    {
        public BeforePrintSheetEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Workbook : IDisposable
    {
        /// <summary>
        /// Every cell prints in 10-point Helvetica in this stub, while DevExpress prints each cell
        /// in its own font.
        /// </summary>
        private const double FontSize = 10;

        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

        public event BeforePrintSheetEventHandler BeforePrintSheet;

        /// <summary>
        /// Reads every sheet's name, visibility and cell texts.
        /// </summary>
        public void LoadDocument(string path)
        {
            using SpreadsheetDocument document = SpreadsheetDocument.Open(path, false);
            // Only OpenXml workbooks open in this stub; DevExpress's LoadDocument also reads other
            // formats, such as xls and csv.
            WorkbookPart part = document.WorkbookPart;
            List<string> shared = part.SharedStringTablePart?.SharedStringTable.Elements<X.SharedStringItem>().Select(s => s.InnerText).ToList() ?? new List<string>();
            List<X.CellFormat> formats = part.WorkbookStylesPart?.Stylesheet.CellFormats?.Elements<X.CellFormat>().ToList() ?? new List<X.CellFormat>();
            Dictionary<uint, string> numberFormats = part.WorkbookStylesPart?.Stylesheet.NumberingFormats?.Elements<X.NumberingFormat>()
                .ToDictionary(f => f.NumberFormatId.Value, f => f.FormatCode.Value) ?? new Dictionary<uint, string>();
            Worksheets.Items.Clear();
            foreach (X.Sheet sheet in part.Workbook.Sheets.Elements<X.Sheet>())
            {
                Worksheet worksheet = new(sheet.Name, sheet.State == null || sheet.State.Value == X.SheetStateValues.Visible);
                WorksheetPart sheetPart = (WorksheetPart)part.GetPartById(sheet.Id);
                foreach (X.Cell cell in sheetPart.Worksheet.Descendants<X.Cell>())
                {
                    Match reference = Regex.Match(cell.CellReference?.Value ?? string.Empty, @"^([A-Z]+)(\d+)$");
                    if (!reference.Success)
                    {
                        continue;
                    }

                    int column = reference.Groups[1].Value.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1) - 1;
                    string format = cell.StyleIndex != null && cell.StyleIndex.Value < formats.Count ? FormatCode(formats[(int)cell.StyleIndex.Value].NumberFormatId?.Value ?? 0, numberFormats) : string.Empty;
                    (string text, bool number, bool error) = CellText(cell, shared, format);
                    worksheet.Cells.Add(new Cell(int.Parse(reference.Groups[2].Value) - 1, column, text, number, error));
                }

                Worksheets.Items.Add(worksheet);
            }
        }

        /// <summary>
        /// Prints each visible sheet that no BeforePrintSheet handler cancels: the cell texts as a grid, page by page.
        /// </summary>
        public void ExportToPdf(Stream stream, PdfExportOptions options)
        {
            TextPdfWriter writer = new();
            for (int i = 0; i < Worksheets.Count; i++)
            {
                Worksheet sheet = Worksheets[i];
                BeforePrintSheetEventArgs args = new(sheet.Name);
                BeforePrintSheet?.Invoke(this, args);
                if (sheet.Visible && !args.Cancel)
                {
                    PrintSheet(sheet, writer);
                }
            }

            if (writer.PageCount == 0)
            {
                writer.NewPage(PageSize(PaperKind.A4).Width, PageSize(PaperKind.A4).Height);
            }

            writer.Save(stream, options?.DocumentOptions.Producer, options?.Compressed ?? true);
        }

        /// <summary>
        /// Lets go of the loaded sheets and their cells.
        /// </summary>
        public void Dispose()
        {
            Worksheets.Items.Clear();
        }

        private static void PrintSheet(Worksheet sheet, TextPdfWriter writer)
        {
            List<Cell> cells = sheet.GetExistingCells().Select(c => sheet.PrintOptions.ErrorsPrintMode == ErrorsPrintMode.Displayed || !c.IsError ? c
                : new Cell(c.RowIndex, c.ColumnIndex, "--", false, true))
                .Where(c => c.DisplayText.Length > 0).ToList();
            if (cells.Count == 0)
            {
                return;
            }

            bool headings = sheet.ActiveView.ShowHeadings;
            int rows = cells.Max(c => c.RowIndex) + 1;
            int columns = cells.Max(c => c.ColumnIndex) + 1;
            Dictionary<(int, int), Cell> grid = cells.GroupBy(c => (c.RowIndex, c.ColumnIndex)).ToDictionary(g => g.Key, g => g.Last());
            // Column widths in points at 100%, the heading column (index -1) included when headings are shown.
            List<int> columnIndexes = Enumerable.Range(headings ? -1 : 0, columns + (headings ? 1 : 0)).ToList();
            Dictionary<int, double> widths = columnIndexes.ToDictionary(c => c, c => 6 + Math.Max(24, c < 0
                ? TextPdfWriter.Measure(rows.ToString(), FontSize)
                : Math.Min(300, cells.Where(x => x.ColumnIndex == c).Select(x => TextPdfWriter.Measure(x.DisplayText, FontSize)).DefaultIfEmpty(0).Max())));
            double rowHeight = FontSize * 1.5;
            (double pageWidth, double pageHeight) = PageSize(sheet.ActiveView.PaperKind);
            if (sheet.ActiveView.Orientation == PageOrientation.Landscape)
            {
                (pageWidth, pageHeight) = (pageHeight, pageWidth);
            }

            Margins margins = sheet.ActiveView.Margins;
            double areaWidth = pageWidth - margins.Left - margins.Right;
            double areaHeight = pageHeight - margins.Top - margins.Bottom;
            WorksheetPrintOptions print = sheet.PrintOptions;
            double scale = 1;
            if (print.FitToPage && print.FitToWidth > 0)
            {
                scale = Math.Min(scale, areaWidth * print.FitToWidth / widths.Values.Sum());
            }

            if (print.FitToPage && print.FitToHeight > 0)
            {
                scale = Math.Min(scale, areaHeight * print.FitToHeight / (rowHeight * (rows + (headings ? 1 : 0))));
            }

            // Columns that fit side by side make one band; each band is printed down all rows before the next.
            List<List<int>> bands = new() { new List<int>() };
            double bandWidth = 0;
            foreach (int column in columnIndexes.Where(c => c >= 0))
            {
                double width = widths[column] * scale;
                if (bands[^1].Count > 0 && bandWidth + width > areaWidth - (headings ? widths[-1] * scale : 0))
                {
                    bands.Add(new List<int>());
                    bandWidth = 0;
                }

                bands[^1].Add(column);
                bandWidth += width;
            }

            int rowsPerPage = Math.Max(1, (int)(areaHeight / (rowHeight * scale)) - (headings ? 1 : 0));
            foreach (List<int> band in bands)
            {
                List<int> pageColumns = (headings ? new[] { -1 } : Array.Empty<int>()).Concat(band).ToList();
                for (int first = 0; first < rows; first += rowsPerPage)
                {
                    writer.NewPage(pageWidth, pageHeight);
                    List<int> pageRows = (headings ? new[] { -1 } : Array.Empty<int>()).Concat(Enumerable.Range(first, Math.Min(rowsPerPage, rows - first))).ToList();
                    double y = margins.Top;
                    foreach (int row in pageRows)
                    {
                        double x = margins.Left;
                        foreach (int column in pageColumns)
                        {
                            double width = widths[column] * scale;
                            grid.TryGetValue((row, column), out Cell cell);
                            string text = row < 0 && column < 0 ? string.Empty
                                : row < 0 ? ColumnName(column)
                                : column < 0 ? (row + 1).ToString()
                                : cell?.DisplayText ?? string.Empty;
                            double textWidth = TextPdfWriter.Measure(text, FontSize * scale);
                            double left = cell != null && cell.IsNumber ? x + width - 3 * scale - textWidth : x + 3 * scale;
                            writer.Text(left, y + 0.25 * rowHeight * scale, FontSize * scale, text);
                            if (print.PrintGridlines)
                            {
                                writer.Line(x, y, x + width, y);
                                writer.Line(x, y + rowHeight * scale, x + width, y + rowHeight * scale);
                                writer.Line(x, y, x, y + rowHeight * scale);
                                writer.Line(x + width, y, x + width, y + rowHeight * scale);
                            }

                            x += width;
                        }

                        y += rowHeight * scale;
                    }
                }
            }
        }

        private static (double Width, double Height) PageSize(PaperKind paper)
        {
            // Any paper other than A4 prints at Letter size in this stub; DevExpress uses the size
            // of the chosen paper.
            return paper == PaperKind.A4 ? (595.28, 841.89) : (612, 792);
        }

        private static string ColumnName(int column)
        {
            string name = string.Empty;
            for (int n = column + 1; n > 0; n = (n - 1) / 26)
            {
                name = (char)('A' + (n - 1) % 26) + name;
            }

            return name;
        }

        private static string FormatCode(uint id, Dictionary<uint, string> custom)
        {
            if (custom.TryGetValue(id, out string code))
            {
                return code;
            }

            return id switch
            {
                1 => "0",
                2 => "0.00",
                3 => "#,##0",
                4 => "#,##0.00",
                9 => "0%",
                10 => "0.00%",
                >= 14 and <= 17 or 22 => "d",
                _ => string.Empty
            };
        }

        /// <summary>
        /// The text a cell shows: shared and inline strings, TRUE/FALSE, errors, and numbers after the common number
        /// formats (decimals, thousands separators, percentages, dates).
        /// </summary>
        private static (string Text, bool Number, bool Error) CellText(X.Cell cell, List<string> shared, string format)
        {
            string value = cell.CellValue?.Text ?? string.Empty;
            X.CellValues type = cell.DataType?.Value ?? X.CellValues.Number;
            if (type == X.CellValues.SharedString)
            {
                return (int.TryParse(value, out int index) && index < shared.Count ? shared[index] : string.Empty, false, false);
            }

            if (type == X.CellValues.InlineString)
            {
                return (cell.InlineString?.InnerText ?? value, false, false);
            }

            if (type == X.CellValues.Boolean)
            {
                return (value == "1" ? "TRUE" : "FALSE", false, false);
            }

            if (type == X.CellValues.Error)
            {
                return (value, false, true);
            }

            if (type != X.CellValues.Number || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return (value, false, false);
            }

            // This stub reads only the first format section and handles only decimals, thousands
            // separators, percentages and plain dates, while DevExpress applies the whole number
            // format.
            string section = format.Split(';')[0];
            string plain = Regex.Replace(section, "\"[^\"]*\"|\\[[^\\]]*\\]|\\\\.", string.Empty);
            if (Regex.IsMatch(plain, "[dmy]", RegexOptions.IgnoreCase) && !plain.Contains('0') && number > 0 && number < 2958466)
            {
                return (DateTime.FromOADate(number).ToString("d", CultureInfo.CurrentCulture), true, false);
            }

            int decimals = plain.Contains('.') ? plain.Substring(plain.IndexOf('.') + 1).TakeWhile(c => c is '0' or '#').Count() : 0;
            bool percent = plain.Contains('%');
            if (!Regex.IsMatch(plain, "[0#]"))
            {
                return (number.ToString(CultureInfo.CurrentCulture), true, false);
            }

            string text = (percent ? number * 100 : number).ToString((plain.Contains(',') ? "N" : "F") + decimals, CultureInfo.CurrentCulture);
            return (percent ? text + "%" : text, true, false);
        }
    }

    public class WorksheetCollection
    {
        internal List<Worksheet> Items { get; } = new();

        public int Count => Items.Count;

        /// <summary>
        /// This stub only indexes sheets by position; DevExpress's collection also takes a sheet
        /// name.
        /// </summary>
        public Worksheet this[int index] => Items[index];
    }

    public class Worksheet
    {
        internal Worksheet(string name, bool visible)
        {
            Name = name;
            Visible = visible;
        }

        internal List<Cell> Cells { get; } = new();

        public string Name { get; }

        public bool Visible { get; }

        public WorksheetView ActiveView { get; } = new WorksheetView();

        public WorksheetPrintOptions PrintOptions { get; } = new WorksheetPrintOptions();

        /// <summary>
        /// The cells stored in the sheet, row by row.
        /// </summary>
        public IEnumerable<Cell> GetExistingCells() => Cells.OrderBy(c => c.RowIndex).ThenBy(c => c.ColumnIndex);
    }

    public class Cell
    {
        internal Cell(int rowIndex, int columnIndex, string displayText, bool isNumber, bool isError)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            DisplayText = displayText;
            IsNumber = isNumber;
            IsError = isError;
        }

        internal int RowIndex { get; }

        internal int ColumnIndex { get; }

        public string DisplayText { get; }

        internal bool IsNumber { get; }

        internal bool IsError { get; }
    }

    public class WorksheetView
    {
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public PaperKind PaperKind { get; set; } = PaperKind.Letter;

        public bool ShowHeadings { get; set; }

        /// <summary>
        /// Page margins in points.
        /// </summary>
        public Margins Margins { get; } = new Margins();
    }

    public class Margins
    {
        public float Top { get; set; } = 54;

        public float Left { get; set; } = 50;

        public float Bottom { get; set; } = 54;

        public float Right { get; set; } = 50;
    }

    public class WorksheetPrintOptions
    {
        public bool PrintGridlines { get; set; }

        public bool FitToPage { get; set; }

        public int FitToWidth { get; set; } = 1;

        public int FitToHeight { get; set; } = 1;

        public ErrorsPrintMode ErrorsPrintMode { get; set; } = ErrorsPrintMode.Displayed;
    }
}
