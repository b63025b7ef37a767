using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using QualeZo.Utils;
using UglyToad.PdfPig;
using Xunit;
using Wordprocessing = DocumentFormat.OpenXml.Wordprocessing;

namespace Program.Tests.QualeZoTests
{
    public class ConversionTests
    {
        /// <summary>
        /// Joins every page's text with a space, so a Contains check can match text on any page,
        /// and a phrase split over a page break is joined by a space.
        /// </summary>
        private static string PdfText(string pdfPath)
        {
            using var pdf = PdfDocument.Open(pdfPath);
            return string.Join(" ", pdf.GetPages().Select(p => p.Text));
        }

        /// <summary>
        /// The input is written to a temp file under the given name, and the PDF goes beside it
        /// with ".pdf" appended, so "note.txt" yields "note.txt.pdf".
        /// </summary>
        private static string Convert(string fileName, byte[] content)
        {
            string path = QualeZoTestData.WriteTemp(content, fileName);
            // Checking the return value first makes a failed conversion fail here rather than as
            // an error when PdfPig opens a missing file.
            Assert.True(PdfUtils.WriteIntoPdf(path, path + ".pdf"));
            return PdfText(path + ".pdf");
        }

        [Fact]
        public void WriteIntoPdf_TextFile_KeepsItsText()
        {
            Assert.Contains("Invoice 4711", Convert("note.txt", Encoding.UTF8.GetBytes("Invoice 4711\nTotal 99.50")));
        }

        [Fact]
        public void WriteIntoPdf_WordDocument_KeepsItsText()
        {
            using var stream = new MemoryStream();
            // The inner using disposes the package before stream.ToArray(), which is when the Open
            // XML parts are written to the stream.
            using (var word = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                word.AddMainDocumentPart().Document = new Wordprocessing.Document(new Wordprocessing.Body(
                    new Wordprocessing.Paragraph(new Wordprocessing.Run(new Wordprocessing.Text("Engagement letter 2023")))));
            }
            Assert.Contains("Engagement letter 2023", Convert("letter.docx", stream.ToArray()));
        }

        [Fact]
        public void WriteIntoPdf_Email_KeepsSubjectAndBody()
        {
            // Headers end in CRLF and a blank line separates them from the body, so both the
            // Subject header and the body text have to reach the PDF.
            string eml = "From: a@example.com\r\nTo: b@example.com\r\nSubject: Bank confirmation\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nBalance at year end 1,250.00\r\n";
            string text = Convert("mail.eml", Encoding.UTF8.GetBytes(eml));
            Assert.Contains("Bank confirmation", text);
            Assert.Contains("1,250.00", text);
        }

        [Fact]
        public void WriteIntoPdf_ForbiddenExtension_WritesNothing()
        {
            // The bytes do not matter here; the ".exe" name is what must be refused.
            string path = QualeZoTestData.WriteTemp(new byte[] { 0x4d, 0x5a }, "tool.exe");
            Assert.False(PdfUtils.WriteIntoPdf(path, path + ".pdf"));
            // A refused file must also leave no output PDF behind.
            Assert.False(File.Exists(path + ".pdf"));
        }

        [Fact]
        public void WriteExcelSheetsToPdfFiles_WritesOnePdfPerVisibleSheet()
        {
            using var stream = new MemoryStream();
            // Disposed before ToArray for the same reason as the Word document above.
            using (var book = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = book.AddWorkbookPart();
                workbookPart.Workbook = new Workbook(new Sheets());
                foreach (var (name, id) in new[] { ("Assets", 1u), ("Liabilities", 2u) })
                {
                    var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    sheetPart.Worksheet = new Worksheet(new SheetData(new Row(new Cell { CellReference = "A1", CellValue = new CellValue(name + " total"), DataType = CellValues.String }) { RowIndex = 1 }));
                    workbookPart.Workbook.Sheets.Append(new Sheet { Name = name, SheetId = id, Id = workbookPart.GetIdOfPart(sheetPart) });
                }
            }
            string path = QualeZoTestData.WriteTemp(stream.ToArray(), "book.xlsx");

            var pdfs = PdfUtils.WriteExcelSheetsToPdfFiles(path);

            // Neither sheet sets a State, so both count as visible; each PDF is found by the sheet
            // name in its path.
            Assert.Equal(2, pdfs.Count);
            Assert.Contains("Liabilities total", PdfText(pdfs.Single(p => p.Contains("Liabilities"))));
        }
    }
}
