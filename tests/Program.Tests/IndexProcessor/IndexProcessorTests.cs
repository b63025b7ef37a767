/*
 * Feeds sample pages through the index processor and checks what lands in the string, amount, date
 * and IBAN indexes of the resulting IndexCollection: each value's location type, text and box.
 * PdfPages and OcrPages are internal so the search tests can reuse them. Other tests cover
 * RectangleReader.ReadText, the StringUtils text helpers, parsing of written months, a word turned
 * a quarter, and the repair of date keys after cache retrieval. The boxes below follow from a
 * fixed width per character: "total" starts after the 8 characters of "Invoice " at x 50, and its
 * box at 98 with width 30 means 6 units per character.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Readers;
using Xunit;
using static Program.Tests.IndexProcessing.IndexTestData;

namespace Program.Tests.IndexProcessing
{
    public class IndexProcessorTests
    {
        /// <summary>Amounts in both formats, numeric and written dates, an IBAN, and a date split over two lines on page 2.</summary>
        internal static readonly IPage[] PdfPages =
        {
            Page(1, (50, 100, "Invoice total 1,234.56"), (50, 130, "Bedrag 2.345,67"), (50, 160, "Datum 25-01-2015"),
                (50, 190, "Signed 11 september 2007"), (50, 220, "IBAN NL91ABNA0417164300"), (50, 250, "Fee 1.234 due 03-04-2015")),
            Page(2, (50, 100, "Paid on 24 december"), (122, 112, "2019"))
        };

        /// <summary>Two OCR lines on one row that merge, a table row "Rent 1.500,00", and an amount behind a '~'.</summary>
        internal static readonly IAzurePage[] OcrPages =
        {
            new OcrPage(1,
                new List<List<IWord>> { OcrLine(50, 100, "Statement"), OcrLine(110, 100, "31-12-2020"), OcrLine(50, 130, "Rent"),
                    OcrLine(300, 130, "1.500,00"), OcrLine(50, 160, "Deposit"), OcrLine(300, 160, "~75,00") },
                new List<IAzureTable>
                {
                    new OcrTable(1, new List<IAzureCell>
                    {
                        new OcrCell(new List<RectangleF> { new RectangleF(50, 130, 24, 10) }, "Rent", 0, 0),
                        new OcrCell(new List<RectangleF> { new RectangleF(300, 130, 48, 10) }, "1.500,00", 0, 1)
                    }, new List<RectangleF> { new RectangleF(50, 130, 298, 10) })
                })
        };

        /// <summary>
        /// Requires exactly one location on the given page and returns it, so a duplicate entry
        /// fails the test.
        /// </summary>
        private static IndexedLocation Single(List<IndexedLocation> locations, int page)
        {
            return Assert.Single(locations, l => l.PageNumber == page);
        }

        [Fact]
        public void IndexDocument_PdfPages_PutsEachValueInItsIndexAtItsPlace()
        {
            IndexCollection indexes = Index(new Doc("report.pdf"), PdfPages);

            // 98 = 50 + 8×6 for "Invoice ", and width 30 = 5 characters × 6.
            Assert.Equal(new RectangleF(98, 100, 30, 10), Box(Single(indexes.StringIndex.Index["total"], 1)));
            // Comma for thousands and dot for decimals makes "1,234.56" an American amount.
            // NoPartialsIndex holds the whole amount's box: 134 = 50 + 14×6, width 48 = 8×6.
            Assert.IsType<IndexedAmericanAmountLocation>(Single(indexes.AmountIndex.Index[1234.56m], 1));
            Assert.Equal(new RectangleF(134, 100, 48, 10), Box(Single(indexes.AmountIndex.NoPartialsIndex[1234.56m], 1)));
            // Dot for thousands and comma for decimals makes "2.345,67" European.
            Assert.IsType<IndexedEuropeanAmountLocation>(Single(indexes.AmountIndex.Index[2345.67m], 1));
            // The date box starts after "Datum ": 86 = 50 + 6×6, and width 60 = 10 characters × 6.
            Assert.Equal(new RectangleF(86, 160, 60, 10), Box(Single(indexes.DateIndex.Index[new DateTime(2015, 1, 25)], 1)));
            var written = Assert.IsType<IndexedWrittenMonthDateLocation>(Single(indexes.DateIndex.Index[new DateTime(2007, 9, 11)], 1));
            // A written-month date keeps its source text, not the whole line.
            Assert.Equal("11 september 2007", written.Text);
            // 80 = 50 + 5×6 for "IBAN ", and width 108 = 18 characters × 6.
            Assert.Equal(new RectangleF(80, 220, 108, 10), Box(Single(indexes.IbanIndex.Index["NL91ABNA0417164300"], 1)));
            // The year on the line below joins "24 december" into one date box spanning both lines.
            Assert.Equal(new RectangleF(98, 100, 66, 22), Box(Single(indexes.DateIndex.Index[new DateTime(2019, 12, 24)], 2)));
        }

        [Fact]
        public void IndexDocument_OcrPagesWithTable_MergesLinesAndReindexesTableAmounts()
        {
            // OCR pages go straight to IndexDocument, and the table on the page makes the
            // processor index its cell amounts again.
            IndexCollection indexes = Processor().IndexDocument(new Doc("scan.pdf"), OcrPages);

            // "Statement" and "31-12-2020" share top 100 and merge into one line, yet the date's
            // Text is only the date.
            Assert.Equal("31-12-2020", Single(indexes.DateIndex.Index[new DateTime(2020, 12, 31)], 1).Text);
            // The table cell's box and the OCR word's box agree here, so the amount keeps the
            // exact rectangle of "1.500,00".
            Assert.Equal(new RectangleF(300, 130, 48, 10), Box(Single(indexes.AmountIndex.NoPartialsIndex[1500m], 1)));
            Assert.Equal(new RectangleF(50, 130, 24, 10), Box(Single(indexes.StringIndex.Index["rent"], 1)));
            // The amount starts after the '~', whose width the character table must know.
            Assert.True(Single(indexes.AmountIndex.Index[75m], 1).Left > 300);
        }

        [Fact]
        public void AmountInsideAnOcrWord_StartsFurtherInAfterWideLettersThanAfterNarrowOnes()
        {
            IndexCollection indexes = Processor().IndexDocument(new Doc("scan.pdf"), new IAzurePage[]
            {
                new OcrPage(1, new List<List<IWord>> { OcrLine(50, 100, "mmm~75,00"), OcrLine(50, 130, "iii~75,00") }, new List<IAzureTable>())
            });

            List<IndexedLocation> amounts = indexes.AmountIndex.Index[75m];
            // Both words start at x 50 and end in the same "~75,00". The amount's Left inside a
            // word is estimated from character widths, so after wide "mmm" it lies further right
            // than after narrow "iii".
            Assert.True(Single(amounts.Where(l => l.Top == 100).ToList(), 1).Left > Single(amounts.Where(l => l.Top == 130).ToList(), 1).Left);
        }

        [Fact]
        public void ReadText_OfTheLeftHalfOfAWordWithACharacterOutsideAscii_CutsTheWordAtTheRectangle()
        {
            // Four characters over 0..40 give 10 units each, and "€" counts as one character like
            // the digits.
            var word = new IndexedLocation(new Doc("euro.pdf"), 1, 0, 0, 40, 10, IndexType.String) { Text = "€100" };

            // The 20-unit-wide rectangle covers the first two characters.
            Assert.Equal("€1", RectangleReader.ReadText(new Dictionary<string, List<IndexedLocation>> { ["€100"] = new() { word } }, new RectangleF(0, 0, 20, 10), 1));
            // QualeZo's copy of the measure: a right edge at the end of the text is on its last character.
            Assert.Equal(3, QualeZo.Utils.StringUtils.GetCharAtRectangleEdge("€100", 40, 40, false));
        }

        [Fact]
        public void ReadText_OfKoreanSyllables_KeepsTheSpacesThatChineseCharactersGoWithout()
        {
            var words = new Dictionary<string, List<IndexedLocation>>
            {
                ["한"] = new() { new IndexedLocation(new Doc("ko.pdf"), 1, 0, 0, 10, 10, IndexType.String) { Text = "한" } },
                ["국"] = new() { new IndexedLocation(new Doc("ko.pdf"), 1, 12, 0, 10, 10, IndexType.String) { Text = "국" } },
                ["中"] = new() { new IndexedLocation(new Doc("ko.pdf"), 1, 0, 20, 10, 10, IndexType.String) { Text = "中" } },
                ["文"] = new() { new IndexedLocation(new Doc("ko.pdf"), 1, 12, 20, 10, 10, IndexType.String) { Text = "文" } },
            };

            // The words sit at 0..10 and 12..22. Hangul syllables are joined with a space, while
            // the Chinese pair below is joined without one.
            Assert.Equal("한 국", RectangleReader.ReadText(words, new RectangleF(0, 0, 30, 10), 1));
            Assert.Equal("中文", RectangleReader.ReadText(words, new RectangleF(0, 20, 30, 10), 1));
            // QualeZo's copy tells Korean and emoji from Chinese the same way.
            Assert.Equal("한 국 😀", QualeZo.Utils.StringUtils.JoinWords(new List<string> { "한", "국", "😀" }));
        }

        [Fact]
        public void RemoveDiacritics_DropsHebrewPoints_AndKeepsTheLettersAndSignsOfTheCodePage()
        {
            // The Hebrew vowel points go while the letters, the pound sign and the degree sign
            // stay.
            Assert.Equal("שלום £5 10°", QualeZo.Utils.StringUtils.RemoveDiacritics("שָׁלוֹם £5 10°"));
        }

        [Fact]
        public void AmbiguousDayMonthDates_KeepBothReadingsUnlessOneFormatPrevails()
        {
            IndexCollection alone = Index(new Doc("a.pdf"), PdfPages);
            // "03-04-2015" alone is indexed twice: as 3 April (European) and as 4 March
            // (American).
            Assert.IsType<IndexedEuropeanDateLocation>(Single(alone.DateIndex.Index[new DateTime(2015, 4, 3)], 1));
            Assert.IsType<IndexedAmericanDateLocation>(Single(alone.DateIndex.Index[new DateTime(2015, 3, 4)], 1));

            // Eleven dates that can only be read day first make the European reading prevail.
            var lines = Enumerable.Range(13, 11).Select(day => (50f, 20f * day, $"Datum {day}-01-2015"))
                .Append((50f, 600f, "Due 03-04-2015")).ToArray();
            // Days 13 to 23 cannot be months, so these eleven lines only read day first. After
            // them the ambiguous line keeps only its European reading.
            IndexCollection european = Index(new Doc("b.pdf"), Page(1, lines));
            Assert.Contains(new DateTime(2015, 4, 3), european.DateIndex.Index.Keys);
            Assert.DoesNotContain(new DateTime(2015, 3, 4), european.DateIndex.Index.Keys);
        }

        [Fact]
        public void AmbiguousAmount_HoldsBothReadings()
        {
            IndexCollection indexes = Index(new Doc("report.pdf"), PdfPages);

            // "Fee 1.234" is keyed under 1234, and the location carries both decimals.
            var fee = Assert.IsType<IndexedAmbiguousAmountLocation>(Single(indexes.AmountIndex.Index[1234m], 1));
            Assert.Equal(1234m, fee.EuropeanDecimal.Decimal);
            Assert.Equal(1.234m, fee.AmericanDecimal.Decimal);
        }

        [Fact]
        public void AmountsOverlappingADate_AreDroppedByTheBuiltInPostProcessors()
        {
            IPage page = Page(1, (50, 160, "Datum 25-01-2015"));
            RectangleF date = new RectangleF(86, 160, 60, 10);

            // override_defaults: only the listed processors (none) run, so the date's numbers stay amounts.
            IndexCollection raw = Processor(onlyListed: true).IndexDocument(new Doc("a.pdf"), new[] { page });
            // With no processors run, some amount found inside the date's box is still present.
            Assert.Contains(raw.AmountIndex.Index.Values.SelectMany(l => l), l => date.Contains(Box(l)));

            // The default run applies the built-in processors, which leave the date as the only
            // value in that box.
            IndexCollection cleaned = Index(new Doc("a.pdf"), page);
            Assert.DoesNotContain(cleaned.AmountIndex.Index.Values.SelectMany(l => l), l => date.Contains(Box(l)));
            Assert.Single(cleaned.DateIndex.Index);
        }

        [Fact]
        public void WrittenMonths_AreReadInOtherLanguagesAndAbbreviated()
        {
            CultureInfo culture = CultureInfo.GetCultureInfo("nl-NL");
            // The culture is Dutch, yet German "Mai" and the English abbreviation "Sept" parse
            // too, while "blue" is no month and fails.
            Assert.True(DateIndex.TryParseWrittenMonthString("3 mrt 2021", out DateTime dutch, culture));
            Assert.True(DateIndex.TryParseWrittenMonthString("5. Mai 2020", out DateTime german, culture));
            Assert.True(DateIndex.TryParseWrittenMonthString("Sept 12, 2019", out DateTime english, culture));
            Assert.Equal(new[] { new DateTime(2021, 3, 3), new DateTime(2020, 5, 5), new DateTime(2019, 9, 12) }, new[] { dutch, german, english });
            Assert.False(DateIndex.TryParseWrittenMonthString("3 blue 2021", out _, culture));
        }

        [Fact]
        public void IbanWithADashAfterTheCountryCode_IsIndexed()
        {
            IndexCollection indexes = Index(new Doc("a.pdf"), Page(1, (50, 220, "IBAN NL-91ABNA0417164300")));

            // The key drops the dash, so the IBAN is found under its plain form.
            Assert.Single(indexes.IbanIndex.Index["NL91ABNA0417164300"]);
        }

        [Fact]
        public void AsianDateAfterACharacterThatNormalizesLonger_IsBoxedAtItsOwnPlace()
        {
            // U+3231 normalizes to three characters, yet the date starts one character in.
            IndexCollection indexes = Index(new Doc("a.pdf"), Page(1, (50, 100, "\u32312020\u5e743\u670831\u65e5")));

            // The date starts at 50 + one character width, not at 50 + 3 widths as the normalized
            // length would suggest.
            Assert.Equal(50 + CharWidth, Single(indexes.DateIndex.Index[new DateTime(2020, 3, 31)], 1).Left);
        }

        /// <summary>
        /// Angle -π/2 is a quarter turn. The bounding box swaps Width and Height, since the turned
        /// word is Height wide and Width tall.
        /// </summary>
        private sealed record TurnedRect(double X, double Y, double Width, double Height) : IOrientedRectangle
        {
            public double Angle => -Math.PI / 2;
            public RectangleF BoundingRectangle => new RectangleF((float)X, (float)Y, (float)Height, (float)Width);
        }

        [Fact]
        public void WordTurnedAQuarterClockwise_IsIndexed()
        {
            // Each next character's Y is one CharWidth lower, so the letters run along the turned
            // baseline.
            var characters = "Invoice".Select((c, i) => (IPdfCharacter)new PdfCharacter(
                new TurnedRect(100, 700 - i * CharWidth, CharWidth, Height), c.ToString())).ToList();
            IPage page = new PdfPage(1, new List<IPdfWord> { new PdfWord(new TurnedRect(100, 700, 7 * CharWidth, Height), "Invoice", characters) });

            IndexCollection indexes = Index(new Doc("turned.pdf"), page);

            Assert.Single(indexes.StringIndex.Index["invoice"]);
        }

        [Fact]
        public void FixDateIndexAfterCacheRetrieval_RoundsKeysToWholeDays()
        {
            var indexes = new IndexCollection();
            indexes.DateIndex.Index[new DateTime(2020, 3, 3, 14, 0, 0)] = new List<IndexedLocation> { new IndexedLocation() };
            indexes.DateIndex.Index[new DateTime(2020, 3, 4)] = new List<IndexedLocation> { new IndexedLocation() };

            indexes.DateIndex.FixDateIndexAfterCacheRetrieval();

            // 14:00 on 3 March rounds to 4 March, and both lists end under that one key, which
            // gives a count of 2.
            Assert.Equal(2, Assert.Single(indexes.DateIndex.Index, kv => kv.Key == new DateTime(2020, 3, 4)).Value.Count);
        }
    }
}
