using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using QualeZo.DocumentMatching;
using QualeZo.DocumentMatching.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    public class DocumentMatchingTests
    {
        [Fact]
        public void Run_FindsEachInputRowsValuesInTheRightDocument()
        {
            var controller = new IndexController(CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("en-GB"));
            var group = new DocumentGroup(Guid.NewGuid(), "Invoices");
            // Builds a one-page invoice with lines at y 100, 130 and 160, indexes it into the
            // shared controller and puts it in the group.
            Document Invoice(string number, string total)
            {
                var document = new Document { FileName = number + ".pdf", FilePath = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(new[]
                {
                    (100.0, 100.0, "Invoice " + number), (100.0, 130.0, "Customer Northwind"), (100.0, 160.0, "Total " + total),
                }), number + ".pdf"), Group = group };
                controller.IndexDocument(document, CancellationToken.None);
                return document;
            }
            var invoices = new List<Document> { Invoice("INV-1001", "250.00"), Invoice("INV-1002", "990.00") };
            var template = new MatchTemplate();
            // Column A carries the invoice number as text and B the total as an amount; their
            // outputs go to C2 and D2, both for the same group.
            foreach (var (column, type) in new[] { ("A", DataType.Text), ("B", DataType.Amount) })
            {
                MatchParameter parameter = template.AddMatchParameter();
                parameter.DataType = type;
                parameter.InputColumn = new InputColumn(parameter, new CellLocation(column, 2));
                OutputColumn output = parameter.AddOutput();
                output.FirstCell = new CellLocation(column == "A" ? "C" : "D", 2);
                output.Group = group;
            }
            DocumentMatchingData data = DocumentMatchingPreparer.CreateDocumentMatchingBaseData(template, new Dictionary<DocumentGroup, List<Document>> { [group] = invoices }, controller);
            // The input rows are in the opposite order to the documents, and the second total is
            // "250" with no decimals, so amounts have to match by value rather than by text.
            DocumentMatchingPreparer.FillWithManualData(data, new List<List<string>> { new() { "INV-1002", "990.00" }, new() { "INV-1001", "250" } });

            DocumentMatchingRow[] rows = DocumentMatchingService.Run(data);

            // Both values of the first row must come from INV-1002, so results cannot follow the
            // position of the row.
            Assert.Equal(new[] { "INV-1002.pdf", "INV-1002.pdf" }, rows[0].TestParameters.Select(p => p.ResultsByGroup[group].FileName));
            Assert.Equal("INV-1001.pdf", rows[1].TestParameters[1].ResultsByGroup[group].FileName);
        }

        [Fact]
        public void Run_WithPercentageRounding_FindsAnAmountOfTheOppositeSignWithinTheTolerance()
        {
            var controller = new IndexController(CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("en-GB"));
            var group = new DocumentGroup(Guid.NewGuid(), "Credit notes");
            var document = new Document { FileName = "CN-7.pdf", FilePath = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(new[]
            {
                (100.0, 100.0, "Credit note CN-7"), (100.0, 160.0, "Total -195.00"),
            }), "CN-7.pdf"), Group = group };
            controller.IndexDocument(document, CancellationToken.None);
            var template = new MatchTemplate();
            MatchParameter parameter = template.AddMatchParameter();
            parameter.DataType = DataType.Amount;
            parameter.InputColumn = new InputColumn(parameter, new CellLocation("A", 2));
            OutputColumn output = parameter.AddOutput();
            output.FirstCell = new CellLocation("B", 2);
            output.Group = group;
            // If read as a percentage of the input, 5 allows up to 10 around 200.00; the document
            // holds -195.00, so the match has to accept the opposite sign and a 5.00 gap.
            output.Rounding = 5m;
            output.PercentageRounding = true;
            DocumentMatchingData data = DocumentMatchingPreparer.CreateDocumentMatchingBaseData(template, new Dictionary<DocumentGroup, List<Document>> { [group] = new List<Document> { document } }, controller);
            DocumentMatchingPreparer.FillWithManualData(data, new List<List<string>> { new() { "200.00" } });

            DocumentMatchingRow[] rows = DocumentMatchingService.Run(data);

            // With ?. a missing result fails as a file name mismatch instead of a
            // NullReferenceException.
            Assert.Equal("CN-7.pdf", rows[0].TestParameters[0].ResultsByGroup[group]?.FileName);
        }
    }
}
