using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Enums;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QualeZo.Indexes;
using QualeZo.Models;
using Xunit;

namespace Program.Tests.DataStorage
{
    public class DocumentStorageTests
    {
        /// <summary>
        /// A fixed en-US culture reads "1,234.56" as comma grouping with a decimal point on any
        /// machine.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("en-US");

        /// <summary>A one-page statement: a year header over five rows of two amount columns (table detection keeps 12 cells or more).</summary>
        private static void WriteStatementPdf(string path)
        {
            // The first row is the header: an empty label over the two years.
            var lines = new[] { ("", "2024", "2023"), ("Revenue", "1,234.56", "1,100.00"), ("Costs", "789.00", "700.00"), ("Gross", "445.56", "400.00"), ("Tax", "111.39", "100.00"), ("Profit", "334.17", "300.00") };
            // Helvetica at 10 points: digits 5.56 wide, comma and point 2.78; amounts end at x 340 and 420.
            static double Width(string text) => text.Sum(c => char.IsDigit(c) ? 5.56 : 2.78);
            var content = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are set 14 points apart from y 700 down: 700, 686, and so on to 630.
                int y = 700 - i * 14;
                content.Append($"BT /F1 10 Tf 1 0 0 1 72 {y} Tm ({lines[i].Item1}) Tj ET ");
                // Amounts are right-aligned. "1,234.56" is 6 digits × 5.56 + 2 × 2.78 = 38.92
                // wide, so it starts at x 301.08. The invariant format keeps a decimal point in
                // the stream.
                content.Append(FormattableString.Invariant($"BT /F1 10 Tf 1 0 0 1 {340 - Width(lines[i].Item2):0.##} {y} Tm ({lines[i].Item2}) Tj ET "));
                content.Append(FormattableString.Invariant($"BT /F1 10 Tf 1 0 0 1 {420 - Width(lines[i].Item3):0.##} {y} Tm ({lines[i].Item3}) Tj ET "));
            }

            var pdf = new PdfDocument();
            PdfPage page = pdf.AddPage();
            // A4 size in points.
            page.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(595, 842));
            var font = new PdfDictionary(pdf);
            // Helvetica is a standard PDF font, so it is named without an embedded font program.
            // WinAnsi encoding covers the ASCII text in the strings.
            font.Elements["/Type"] = new PdfName("/Font");
            font.Elements["/Subtype"] = new PdfName("/Type1");
            font.Elements["/BaseFont"] = new PdfName("/Helvetica");
            font.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
            var fonts = new PdfDictionary(pdf);
            fonts.Elements["/F1"] = font;
            page.Resources.Elements["/Font"] = fonts;
            page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes(content.ToString()));
            pdf.Save(path);
        }

        private static List<(int Page, int Row, int Column, decimal Value)> AmountCells(Dictionary<int, List<Table>> tables)
        {
            // Ordering by page, row and column makes the lists comparable whatever order the
            // tables come in.
            return tables.SelectMany(page => page.Value.SelectMany(t => t.Cells.OfType<AmountCell>()).Select(c => (page.Key, c.Row, c.Column, c.Value)))
                .OrderBy(c => c.Key).ThenBy(c => c.Row).ThenBy(c => c.Column).ToList();
        }

        /// <summary>
        /// Adds the statement to the project as 008's DocumentStorage.CreateDocument does, then indexes and
        /// saves it as DocumentProcessingService and DocumentStorage.SaveIndexedDocument do.
        /// </summary>
        private static async Task<(PRIBEVIODocument Document, string Original)> AddIndexedDocumentAsync(StorageRoot root, string projectId)
        {
            string original = Path.Combine(root.Root, "statement.pdf");
            WriteStatementPdf(original);
            DocumentMetadata metadata = root.Storage.CreateDocumentMetadata(projectId, original, "hash");
            // The file is copied to the path the metadata chose. The original stays in place so it
            // can later be removed from the metadata by that path.
            File.Copy(original, metadata.DocumentPath);
            var document = new PRIBEVIODocument { Id = metadata.Id, FilePath = metadata.DocumentPath, FileName = Path.GetFileName(metadata.DocumentPath), DisplayName = metadata.DisplayName };
            await root.Storage.SaveDocumentMetadata(projectId, metadata);
            var indexer = new IndexController(Culture, Culture, false, false, false, false);
            indexer.IndexDocument(document, CancellationToken.None);
            // The indexes are set before the save so that they are stored with the document.
            document.Indexes = indexer.GetIndexCollection(document, false);
            await root.Storage.SaveDocumentAsync(projectId, document);
            return (document, original);
        }

        [Fact]
        public async Task Document_IsSavedWithIndexAndTablesAndReadBackById()
        {
            using var root = new StorageRoot();
            ProjectMetadata project = await root.CreateProjectAsync("Documents");
            (PRIBEVIODocument document, _) = await AddIndexedDocumentAsync(root, project.Id);

            IPribevioDocument loaded = await root.Storage.GetDocumentByIdAsync(project.Id, document.Id, OcrType.None);

            Assert.Equal(("statement.pdf", true, document.Id), (loaded.DisplayName, loaded.IsIndexed, loaded.Id));
            Assert.Contains(1234.56m, loaded.Indexes.AmountIndex.Index.Keys);
            Assert.Equal(document.Indexes.AmountIndex.Index.Keys.OrderBy(k => k), loaded.Indexes.AmountIndex.Index.Keys.OrderBy(k => k));
            Assert.Equal(document.Indexes.StringIndex.Index.Keys.OrderBy(k => k), loaded.Indexes.StringIndex.Index.Keys.OrderBy(k => k));
            // GetAmounts returns one amount for each key of the reloaded amount index.
            Assert.Equal(loaded.Indexes.AmountIndex.Index.Count, loaded.IndexController.GetAmounts((PRIBEVIODocument)loaded).Count);
            var savedCells = AmountCells(document.DocumentTables.Tables);
            Assert.Contains(savedCells, c => c.Value == 334.17m);
            // Table cells come back with the same page, row, column and value.
            Assert.Equal(savedCells, AmountCells(loaded.DocumentTables.Tables));
        }

        [Fact]
        public async Task IndexedDocument_WrittenIntoAnotherProject_ReopensByTheListedIdWithIndexAndTables()
        {
            using var root = new StorageRoot();
            ProjectMetadata project = await root.CreateProjectAsync("Documents");
            ProjectMetadata copy = await root.CreateProjectAsync("Saved as");
            (PRIBEVIODocument document, _) = await AddIndexedDocumentAsync(root, project.Id);

            // As ProjectService.SaveProjectFilesToDiskAsync writes each document of the open project,
            // and as the program reopens a project: each document by the id its metadata lists.
            await root.Storage.SaveIndexedDocumentToPathAsync(document, Path.Combine(root.Storage.GetPathToProject(copy.Id), document.FileName), copy.Id);
            DocumentMetadata listed = Assert.Single((await root.Storage.GetDocumentMetadataAsync(copy.Id)).DocumentsMetadata);
            IPribevioDocument loaded = await root.Storage.GetDocumentByIdAsync(copy.Id, listed.Id, OcrType.None);

            Assert.Equal((document.Id, "statement.pdf", true), (loaded.Id, loaded.DisplayName, File.Exists(listed.DocumentPath)));
            Assert.Equal(document.Indexes.AmountIndex.Index.Keys.OrderBy(k => k), loaded.Indexes.AmountIndex.Index.Keys.OrderBy(k => k));
            Assert.Equal(AmountCells(document.DocumentTables.Tables), AmountCells(loaded.DocumentTables.Tables));
        }

        [Fact]
        public async Task Document_ReadForAnotherOcrTypeOrAfterRemoval()
        {
            using var root = new StorageRoot();
            ProjectMetadata project = await root.CreateProjectAsync("Documents");
            (PRIBEVIODocument document, string original) = await AddIndexedDocumentAsync(root, project.Id);

            // Nothing was indexed for the Vision OCR: the PDF loads without indexes or tables.
            IPribevioDocument vision = await root.Storage.GetDocumentByIdAsync(project.Id, document.Id, OcrType.VisionApi);
            Assert.Equal((false, 0), (vision.IsIndexed, vision.DocumentTables.Tables.Count));

            // Removing by the original path returns the id the first time. A second removal finds
            // nothing and returns an empty string.
            Assert.Equal(document.Id, await root.Storage.RemoveDocumentFromDocumentMetadata(project.Id, original));
            Assert.Equal(string.Empty, await root.Storage.RemoveDocumentFromDocumentMetadata(project.Id, original));
            root.Storage.RemoveDocument(project.Id, document.Id);
            // Every file in the project folder whose name starts with the document id is gone.
            Assert.Empty(Directory.GetFiles(root.Storage.GetPathToProject(project.Id), document.Id + "*"));
            // Reading a removed document throws a plain Exception whose message says the file does
            // not exist.
            var error = await Assert.ThrowsAsync<Exception>(() => root.Storage.GetDocumentByIdAsync(project.Id, document.Id, OcrType.None));
            Assert.Contains("File does not exist", error.Message);
        }
    }
}
