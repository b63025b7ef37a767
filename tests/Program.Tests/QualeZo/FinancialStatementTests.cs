/*
 * Tests the financial statement analysis on made-up PDFs, each page given as (left, top, text)
 * lines. Each test writes its PDF to a fresh temporary folder and indexes it with IndexedDocument
 * before anything reads document.Indexes. The tests then build a context graph through Graph, or
 * call the table detection directly. They check the detected years, the column sums, the
 * previous-year matches between two graphs, the amounts compared with their notes, where the cash
 * flow statement is found, and the table found on a page.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using QualeZo.FinancialStatements;
using QualeZo.FinancialStatements.Context;
using QualeZo.FinancialStatements.Context.Analyzers;
using QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.Context.Detectors.Year;
using QualeZo.FinancialStatements.MathematicalAccuracy;
using QualeZo.FinancialStatements.PreviousYear;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Settings;
using QualeZo.Services;
using QualeZo.Services.Columns;
using QualeZo.TableDetection;
using QualeZo.Utils;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    public class FinancialStatementTests
    {
        /// <summary>
        /// A balance sheet with a 2023 and a 2022 column; the four lines of each column add up to
        /// the total.
        /// </summary>
        internal static (double, double, string)[] BalanceSheet(string cash2023 = "100.00", string total2023 = "600.00") => new (double, double, string)[]
        {
            (100, 80, "Balance sheet"),
            (300, 110, "2023"), (400, 110, "2022"),
            (100, 140, "Cash"), (300, 140, cash2023), (400, 140, "90.00"),
            (100, 160, "Receivables"), (300, 160, "200.00"), (400, 160, "150.00"),
            (100, 180, "Inventory"), (300, 180, "300.00"), (400, 180, "260.00"),
            (100, 200, "Total assets"), (300, 200, total2023), (400, 200, "500.00"),
        };

        /// <summary>
        /// Each array in pages becomes one PDF page. The file goes into its own temporary folder,
        /// so two tests can use the same file name without clashing. The index collection is stored
        /// on the document before it is returned.
        /// </summary>
        internal static Document IndexedDocument(string fileName, params (double, double, string)[][] pages)
        {
            var document = new Document { FilePath = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(pages), fileName), FileName = fileName };
            // Both cultures are en-GB, whose period decimal point and comma grouping match amounts
            // written as "100.00" and "5,000" in these tests.
            var controller = new IndexController(CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("en-GB"));
            controller.IndexDocument(document, CancellationToken.None);
            document.Indexes = controller.GetIndexCollection(document);
            return document;
        }

        /// <summary>
        /// Each call gives new default settings objects, so a test can replace one of them, as
        /// FindSuggestions does with the note settings, without affecting the other tests.
        /// </summary>
        internal static AlgorithmSettings Settings() => new AlgorithmSettings
        {
            MathematicalAccuracySettings = new MathematicalAccuracySettings(),
            NoteDetectionSettings = new NoteDetectionSettings(),
            YearDetectionSettings = new YearDetectionSettings(),
        };

        /// <summary>
        /// The document's own FileName is passed as the name of the graph.
        /// </summary>
        internal static IContextGraph Graph(Document document) =>
            new ContextGraphBuilder(new NoteDetectorContext(), new YearDetector(), new TableAnalysisService(new ColumnAnalysisService()))
                .BuildGraph(document, document.FileName, Settings());

        [Fact]
        public void BuildGraph_FindsTheTableYearsAndTheSumsOfABalanceSheet()
        {
            IContextGraph graph = Graph(IndexedDocument("balance.pdf", BalanceSheet()));

            // The "2023" header stands left of "2022", at x 300 against x 400, and the test
            // expects 2023 as the current year and 2022 as the previous.
            Assert.Equal(2023, graph.DetectedYears.CurrentYear);
            Assert.Equal(2022, graph.DetectedYears.PreviousYear);
            // The sums of all tables are flattened, and exactly one may have 600 as its total: the
            // 2023 parts 100 + 200 + 300 = 600.
            Sum total = Assert.Single(graph.SumsByTable.SelectMany(kvp => kvp.Value), sum => sum.Total.Value == 600m);
            Assert.True(total.Correct);
            Assert.Equal(new[] { 100m, 200m, 300m }, total.Parts.Select(p => p.Value).OrderBy(v => v));
            // The total's own cell is marked as a total and falls in the 2023 column, under the
            // header at x 300.
            Assert.True(graph.GetContext(total.Total.IndexedLocation).IsTotal);
            Assert.Equal(2023, graph.GetContext(total.Total.IndexedLocation).Year);
        }
    
        [Fact]
        public void BuildGraph_TablesWithoutYearsOutnumberingTheDatedOne_DetectsTheDatedYear()
        {
            // The first page's table has no year header: 400 + 250 + 150 + 60 + 40 = 900, and 380
            // + 270 + 110 + 45 + 35 = 840. The second page is the balance sheet with its "2022"
            // header line removed, so "2023" is the only year written.
            IContextGraph graph = Graph(IndexedDocument("undated.pdf", new (double, double, string)[]
            {
                (100, 80, "Fixed assets"),
                (100, 140, "Land"), (300, 140, "400.00"), (400, 140, "380.00"),
                (100, 160, "Buildings"), (300, 160, "250.00"), (400, 160, "270.00"),
                (100, 180, "Machinery"), (300, 180, "150.00"), (400, 180, "110.00"),
                (100, 200, "Vehicles"), (300, 200, "60.00"), (400, 200, "45.00"),
                (100, 220, "Equipment"), (300, 220, "40.00"), (400, 220, "35.00"),
                (100, 240, "Total fixed assets"), (300, 240, "900.00"), (400, 240, "840.00"),
            }, BalanceSheet().Where(line => line.Item3 != "2022").ToArray()));

            Assert.Equal(2023, graph.DetectedYears.CurrentYear);
        }

        [Fact]
        public void FindAllMatches_PairsTheSharedYearOfTwoStatementsAndFlagsADifferentAmount()
        {
            IContextGraph current = Graph(IndexedDocument("cy.pdf", BalanceSheet()));
            // The previous-year file's 2022 column reads 90, 150, 265 and 505, while the current
            // file's 2022 column reads 90, 150, 260 and 500. Cash and receivables agree, and
            // inventory differs by 5.
            IContextGraph previous = Graph(IndexedDocument("py.pdf", new (double, double, string)[]
            {
                (100, 80, "Balance sheet"),
                (300, 110, "2022"), (400, 110, "2021"),
                (100, 140, "Cash"), (300, 140, "90.00"), (400, 140, "70.00"),
                (100, 160, "Receivables"), (300, 160, "150.00"), (400, 160, "120.00"),
                (100, 180, "Inventory"), (300, 180, "265.00"), (400, 180, "210.00"),
                (100, 200, "Total assets"), (300, 200, "505.00"), (400, 200, "400.00"),
            }));

            var matches = new PreviousYearContextAnalyzer(current, previous, new YearDetectionSettings()).FindAllMatches(false, 3);

            // Only the 2022 amounts 90 and 150 count as correct matches.
            Assert.Equal(new[] { 90m, 150m }, matches.Where(m => m.Correct).Select(m => m.Amount).OrderBy(a => a));
            // Inventory is matched by its current-file amount 260 and reports the previous file's
            // 265.
            YearMatch inventory = Assert.Single(matches, m => m.Amount == 260m);
            Assert.False(inventory.Correct);
            Assert.Equal(265m, inventory.PyAmount);
            // The previous-year location of every match is in the py.pdf document.
            Assert.All(matches, m => Assert.Equal("py.pdf", ((Document)m.PreviousYearLocation.Document).FileName));
            Assert.Equal(2, new PreviousYearContextAnalyzer(current, previous, null).FindAllMatches(true, 3).Count);
        }

        [Fact]
        public void FindAllMatches_WithDifferentScaleNumbers_MatchesThousands()
        {
            IContextGraph current = Graph(IndexedDocument("cy-full.pdf", BalanceSheet()));
            // Every amount here is the current file's 2022 amount divided by 1000, for example
            // 0.26 for 260, and the page has no "Balance sheet" title.
            IContextGraph previous = Graph(IndexedDocument("py-thousands.pdf", new (double, double, string)[]
            {
                (300, 110, "2022"), (400, 110, "2021"),
                (100, 140, "Cash"), (300, 140, "0.09"), (400, 140, "0.07"),
                (100, 160, "Receivables"), (300, 160, "0.15"), (400, 160, "0.12"),
                (100, 180, "Inventory"), (300, 180, "0.26"), (400, 180, "0.21"),
                (100, 200, "Total assets"), (300, 200, "0.50"), (400, 200, "0.40"),
            }));

            // With default settings the scaled amounts give no match. Only the
            // MatchDifferentScaleNumbers setting makes matches appear.
            Assert.Empty(new PreviousYearContextAnalyzer(current, previous, new YearDetectionSettings()).FindAllMatches(true, 3));
            Assert.NotEmpty(new PreviousYearContextAnalyzer(current, previous, new YearDetectionSettings { MatchDifferentScaleNumbers = true }).FindAllMatches(true, 3));
        }
    
        [Fact]
        public void FindSuggestions_ChecksEachStatementAmountAgainstItsNote()
        {
            // The column at x 250 holds the note numbers 1 to 3 for cash, receivables and
            // inventory. The total has no note number.
            var statement = new (double, double, string)[]
            {
                (100, 80, "Balance sheet"),
                (250, 110, "Note"), (300, 110, "2023"), (400, 110, "2022"),
                (100, 140, "Cash"), (250, 140, "1"), (300, 140, "100.00"), (400, 140, "90.00"),
                (100, 160, "Receivables"), (250, 160, "2"), (300, 160, "200.00"), (400, 160, "150.00"),
                (100, 180, "Inventory"), (250, 180, "3"), (300, 180, "300.00"), (400, 180, "260.00"),
                (100, 200, "Total assets"), (300, 200, "600.00"), (400, 200, "500.00"),
            };
            (double, double, string)[] Note(string heading, string line, string amount) =>
                new (double, double, string)[] { (100, 110, heading), (100, 130, line), (300, 130, amount) };
            // Page 1 is the statement, and pages 2 to 5 are notes 1 to 4. Note 2 says 210 where
            // the statement says 200. Note 4 is not referred to by any line of the statement.
            Document document = IndexedDocument("notes.pdf", statement,
                Note("1 Cash", "Cash at bank", "100.00"), Note("2 Receivables", "Trade receivables", "210.00"),
                Note("3 Inventory", "Raw materials", "300.00"), Note("4 Equity", "Share capital", "50.00"));
            AlgorithmSettings settings = Settings();
            // The setting is 1 here, and each note fills a single page.
            settings.NoteDetectionSettings = new NoteDetectionSettings { MinPagesConsolidatedNotes = 1 };
            IContextGraph graph = new ContextGraphBuilder(new NoteDetectorContext(), new YearDetector(), new TableAnalysisService(new ColumnAnalysisService()))
                .BuildGraph(document, document.FileName, settings);

            List<InternalConsistencySuggestion> suggestions = new InternalConsistencyContextAnalyzer().FindSuggestions(graph);

            // Note 4 is detected too, though no statement line refers to it.
            Assert.Equal(new[] { 1, 2, 3, 4 }, graph.NoteDetector.DetectedNotes.ConsolidatedNotes.Keys.OrderBy(k => k));
            // Cash (100) and inventory (300) agree with notes 1 and 3.
            Assert.Equal(new[] { 100m, 300m }, suggestions.Where(s => s.Correct).Select(s => s.Context.Amount));
            InternalConsistencySuggestion wrong = Assert.Single(suggestions, s => !s.Correct);
            Assert.Equal(200m, wrong.Context.Amount);
            // The single index of the wrong suggestion is on page 3, which is the page of note 2.
            Assert.Equal(3, Assert.Single(wrong.Indexes).PageNumber);
        }
    
        [Fact]
        public void BuildGraph_FindsTheCashFlowWhoseClosingCashIsADetailLineOfCurrentAssets()
        {
            (double, double, string)[] Note(int number, string title) => new (double, double, string)[]
            {
                (60, 60, number + " " + title), (330, 100, "2025"), (450, 100, "2024"),
                (60, 130, "Opening"), (330, 130, "100"), (450, 130, "90"), (60, 150, "Closing"), (330, 150, "100"), (450, 150, "90"),
            };
            (double, double, string)[] Line(double top, string line, string note, string cy, string py) =>
                new (double, double, string)[] { (60, top, line), (250, top, note), (330, top, cy), (450, top, py) };

            // Cash sits in current assets, a sub-total of total assets; the cash flow closes on it.
            var balance = new[]
            {
                new (double, double, string)[] { (60, 60, "Balance sheet as at 31 December 2025"), (250, 100, "Note"), (330, 100, "2025"), (450, 100, "2024") },
                Line(130, "Property", "3", "5,000", "4,000"), Line(150, "Inventories", "4", "1,000", "900"), Line(170, "Cash", "5", "500", "600"),
                Line(190, "Total current assets", "", "1,500", "1,500"), Line(210, "Total assets", "", "6,500", "5,500"),
                Line(250, "Share capital", "6", "3,000", "2,500"), Line(270, "Retained earnings", "7", "1,000", "1,000"),
                Line(290, "Total equity", "", "4,000", "3,500"), Line(310, "Payables", "", "2,500", "2,000"),
                Line(330, "Total equity and liabilities", "", "6,500", "5,500"),
            }.SelectMany(l => l).ToArray();
            // The cash flow adds up: 300 - 400 = -100, and 600 - 100 = 500 closing cash. 500 is
            // the 2025 cash line of the balance sheet, which sits inside current assets (1,000 +
            // 500 = 1,500) rather than among the totals. The 2024 column gives 600 in the same
            // way.
            var cashFlow = new[]
            {
                new (double, double, string)[] { (60, 60, "Cash flow statement 2025"), (330, 100, "2025"), (450, 100, "2024") },
                Line(130, "Operating cash flow", "", "300", "100"), Line(150, "Investing cash flow", "", "-400", "-200"),
                Line(170, "Net change in cash", "", "-100", "-100"), Line(190, "Opening cash", "", "600", "700"),
                Line(210, "Closing cash", "", "500", "600"),
            }.SelectMany(l => l).ToArray();

            // Page 1 is the balance sheet, page 2 the cash flow, and pages 3 to 7 the notes 3 to
            // 7.
            IContextGraph graph = Graph(IndexedDocument("cash flow.pdf", balance, cashFlow, Note(3, "Property"), Note(4, "Inventories"),
                Note(5, "Cash"), Note(6, "Share capital"), Note(7, "Retained earnings")));

            Assert.Equal(2, graph.StatementDetector.ConsolidatedStatements.CashFlow.PageNumber);
        }

        [Fact]
        public void FindTables_FindsTheTableOfTheStatementPageOnly()
        {
            // The second page has only a line of text and no amounts.
            Document document = IndexedDocument("tables.pdf", BalanceSheet(), new (double, double, string)[] { (100, 100, "Signed by the board on 1 March") });
            var amounts = document.Indexes.AmountIndex.NoPartialsIndex.SortIndexByPage(document.Indexes.NotInMainOrientation, document, true);
            var strings = document.Indexes.StringIndex.Index.SortIndexByPage(document.Indexes.NotInMainOrientation, document);

            // The result is keyed by page number, and key 1 is the balance sheet page.
            var tablesByPage = new TableDetectionService(new TableAnalysisService(new ColumnAnalysisService())).FindTables(amounts, strings);

            Table table = Assert.Single(Assert.Single(tablesByPage, kvp => kvp.Key == 1).Value);
            // Columns without amount cells, such as the labels, are dropped. The first amount
            // column left is 2023 and the second is 2022.
            var amountColumns = table.Columns.Select(c => c.Cells.OfType<AmountCell>().Select(cell => cell.Value).ToList()).Where(values => values.Any()).ToList();
            Assert.Equal(new[] { 100m, 200m, 300m, 600m }, amountColumns[0]);
            Assert.Equal(new[] { 90m, 150m, 260m, 500m }, amountColumns[1]);
            // Four rows with 600 in row 3 fit rows counted from zero over the four amount lines,
            // with the year header outside them.
            Assert.Equal(4, table.Rows.Count);
            Assert.Contains(table.Cells.OfType<AmountCell>(), cell => cell.Value == 600m && cell.Row == 3);
        }
    }
}
