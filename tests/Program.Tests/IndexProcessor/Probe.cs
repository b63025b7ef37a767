using System;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using Xunit;
using Xunit.Abstractions;
using static Program.Tests.IndexProcessing.IndexTestData;

namespace Program.Tests.IndexProcessing
{
    public class Probe
    {
        private readonly ITestOutputHelper output;
        public Probe(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Dump()
        {
            var doc = new Doc("report.pdf");
            var ic = Index(doc,
                Page(1, (50, 100, "Invoice total 1,234.56"), (50, 130, "Bedrag 2.345,67"), (50, 160, "Datum 25-01-2015"),
                    (50, 190, "Signed 11 september 2007"), (50, 220, "IBAN NL91ABNA0417164300"), (50, 250, "Fee 1.234 due 03-04-2015")),
                Page(2, (50, 100, "Paid on 24 december"), (122, 112, "2019")));
            foreach (var kv in ic.StringIndex.Index) output.WriteLine($"S {kv.Key}: " + string.Join("; ", kv.Value.Select(l => $"p{l.PageNumber} {Box(l)} '{l.Text}'")));
            foreach (var kv in ic.AmountIndex.Index) output.WriteLine($"A {kv.Key}: " + string.Join("; ", kv.Value.Select(l => $"{l.GetType().Name} p{l.PageNumber} {Box(l)} '{l.Text}'")));
            foreach (var kv in ic.AmountIndex.NoPartialsIndex) output.WriteLine($"N {kv.Key}: " + string.Join("; ", kv.Value.Select(l => $"p{l.PageNumber} {Box(l)} '{l.Text}'")));
            foreach (var kv in ic.DateIndex.Index) output.WriteLine($"D {kv.Key:yyyy-MM-dd}: " + string.Join("; ", kv.Value.Select(l => $"{l.GetType().Name} p{l.PageNumber} {Box(l)} '{l.Text}'")));
            foreach (var kv in ic.IbanIndex.Index) output.WriteLine($"I {kv.Key}: " + string.Join("; ", kv.Value.Select(l => $"p{l.PageNumber} {Box(l)} '{l.Text}'")));
        }
    }
}
