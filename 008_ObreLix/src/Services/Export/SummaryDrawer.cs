/*
 * Builds summary pages for a PDF from a set of review items and places them at the start of the
 * document. The work runs in two passes over shared instance state. The measuring pass lays out
 * every text item as a rectangle grouped by summary page number: a tickmark legend at the top
 * right of the first page, then a title, the date and one section per review type. It advances a
 * running Y position and breaks to a new page when a rectangle passes the bottom margin. The
 * drawing pass then adds one PDF page per group and draws the stored rectangles, after which the
 * same number of pages is taken from the end of the document and moved to the front.
 */
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.Settings;
using ObreLix.Services.Logging;
using QualeZo;
using QualeZo.Models;
using QualeZo.Utils;
using DevExpress.Pdf;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObreLix.Services.Export
{
    public class SummaryDrawer : ISummaryDrawer
    {
        private readonly SummaryDrawerSettings settings;
        private readonly ITickmarkStampService tickmarkStampService;
        private readonly IDrawableFontService fontService;
        private readonly ILogger logger;

        // pages and lines drawable items
        private Dictionary<int, List<SummaryDrawableItem>> drawableItemsByPage = new Dictionary<int, List<SummaryDrawableItem>>();

        private DocumentProcessor documentProcessor;
        /// <summary>
        /// Page area inside the margins, taken from the first new page's crop box; all measuring
        /// uses it, including for later pages.
        /// </summary>
        private RectangleF writeableRect;
        /// <summary>
        /// Area taken by the tickmark legend on page 1; GetDrawableRectWidth uses it to narrow
        /// stamped description lines that start beside the legend.
        /// </summary>
        private RectangleF legendRect;
        private PdfPage writeablePage;
        /// <summary>
        /// Summary page currently being filled during measurement; only AddDrawableItem advances
        /// it.
        /// </summary>
        private int currentPage = 1;

        /// <summary>
        /// Top edge for the next measured item; AddDrawableItem moves it down by the item's height
        /// plus LineSpace and resets it to the top on a page break.
        /// </summary>
        private float NextYPosition { get; set; }

        /// <summary>
        /// Section headings per review type; MeasureSummary indexes this directly, so it is only
        /// called with these four types.
        /// </summary>
        private readonly Dictionary<ReviewType, string> pageHeaders = new Dictionary<ReviewType, string>() {
            {ReviewType.MathematicalAccuracy, Properties.Resources.SummaryPage_MA_Title},
            {ReviewType.InternalConsistency, Properties.Resources.SummaryPage_IC_Title},
            {ReviewType.PreviousYearConsistency, Properties.Resources.SummaryPage_PY_Title},
            {ReviewType.Comment, Properties.Resources.SummaryPage_Comments_title}
        };

        /// <summary>
        /// Matches a comment consisting only of the resource text, a space and a number, anchored
        /// at both ends; MeasureSummary leaves such items out unless they are declined.
        /// </summary>
        private readonly string filterCommentRegex = $@"^\b{Properties.Resources.MA_Filter_Comment_Summary_Filter} \d+\b$";

        public SummaryDrawer(
            ITickmarkStampService _tickmarkStampService,
            IDrawableFontService _fontService,
            IOptions<SummaryDrawerSettings> _settings,
            ILogger _logger)
        {
            this.tickmarkStampService = _tickmarkStampService;
            // A null options wrapper or value falls back to default settings, so settings is never
            // null afterwards.
            this.settings = _settings?.Value ?? new SummaryDrawerSettings();
            logger = _logger;
            fontService = _fontService;
        }

        #region Interfaces Methods

        public void AddExportSummaryToDocument(IEnumerable<ReviewItem> reviewItems,  DocumentProcessor processor)
        {
            // Without a processor nothing is measured or added; the error is logged if a logger
            // exists and the document stays as it is.
            if (processor == null)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Document processor cannot be null"));

                return;
            }

            documentProcessor = processor;
            // Pages are created first and moved afterwards, and the returned count tells the move
            // how many trailing pages belong to the summary.
            var numberOfPages = CreatePagesForSummary(reviewItems);
            MoveSummaryPageToStart(numberOfPages);
        }

        #endregion

        #region Drawing Methods

        /// <summary>
        /// Main function to create the pages structure and draw the elements
        /// </summary>
        /// <param name="reviewItems"></param>
        /// <returns></returns>
        private int CreatePagesForSummary(IEnumerable<ReviewItem> reviewItems)
        {
            // initial setup
            drawableItemsByPage.Clear();

            // The first summary page is created up front because measurement needs a page and its
            // crop box to measure strings against; later pages are only added in the drawing loop.
            writeablePage = CreateNewPage(documentProcessor);
            writeableRect = SetWriteableRect(writeablePage);
            currentPage = 1;
            NextYPosition = writeableRect.Y;

            // After this, every item has a final rectangle and a page key; nothing has been drawn
            // yet.
            MeasurePagesForSummary(reviewItems);


            // drawing
            foreach(var pageEntry in drawableItemsByPage)
            {
                // Page 1 reuses the page created during setup; every later group gets a fresh
                // page, and writeablePage then points to it for the DrawText calls below.
                if(pageEntry.Key > 1 )
                {
                    writeablePage = CreateNewPage(documentProcessor);
                }

                foreach(var item in pageEntry.Value)
                {
                    // Items tied to a review item get their text rebuilt with the final summary
                    // page count, since during measurement only the pages reached so far were
                    // known; for example, target page 3 with 2 summary pages is drawn as "Page 5".
                    // Plain items draw their stored text.
                    var description = item.ReviewItem == null
                        ? item.Text
                        : GetItemDescription(item.ReviewItem, drawableItemsByPage.Count);

                    documentProcessor.DrawText(writeablePage, description, item.Rect, item.FontSettings.Font, item.FontSettings.Color);
                }
            }

            // Equals the number of pages created here, because every key holds at least one item.
            return drawableItemsByPage.Count;

        }

        private void MeasurePagesForSummary(IEnumerable<ReviewItem> reviewItems)
        {
            // The legend is measured first, at the top right of page 1, so legendRect is known
            // when section lines are sized. NextYPosition is then reset because the title and
            // sections start at the same top edge beside the legend.
            MeasureTickmarkLegend(reviewItems);
            NextYPosition = writeableRect.Y;

            // One stamp size for all sections keeps description text aligned at the same X in
            // every row.
            var largestStamp = GetLargestStampSize(reviewItems);
            MeasureTitle();
            MeasureDate();
            // Sections appear in this fixed order; a type with no items produces no section at
            // all.
            MeasureSummary(ReviewType.MathematicalAccuracy, reviewItems.Where(r => r.Type == ReviewType.MathematicalAccuracy), largestStamp);
            MeasureSummary(ReviewType.InternalConsistency, reviewItems.Where(r => r.Type == ReviewType.InternalConsistency), largestStamp);
            MeasureSummary(ReviewType.PreviousYearConsistency, reviewItems.Where(r => r.Type == ReviewType.PreviousYearConsistency), largestStamp);
            MeasureSummary(ReviewType.Comment, reviewItems.Where(r => r.Type == ReviewType.Comment), largestStamp);
        }


        private void MeasureTitle()
        {
            var rect = GetDrawableRectF(Properties.Resources.SummaryPage_Header, fontService.SummaryTitle);
            AddDrawableItem(rect, Properties.Resources.SummaryPage_Header, fontService.SummaryTitle);
        }

        private void MeasureDate()
        {
            // Uses the current date in the current culture's short date pattern.
            var text = DateTime.Now.ToShortDateString();
            var rect = GetDrawableRectF(text, fontService.SummaryText);

            AddDrawableItem(rect, text, fontService.SummaryText);
        }

        private void MeasureTickmarkLegend(IEnumerable<ReviewItem> reviewItems)
        {
            var tickmarkLegendItems = GetTickmarkLegendItems(reviewItems);
            var legendDimensions = GetTickmarkLegendDimensions(tickmarkLegendItems);

            var titleSize = documentProcessor.MeasureString(writeablePage, Properties.Resources.SummaryPage_TickmarkLegend, writeableRect, fontService.SummaryLegendTitle.Font);
            // LegendHeight arrives as 0 and serves as a running offset below the legend top:
            // title, then a gap, then rows.
            legendDimensions.LegendHeight += titleSize.Height + settings.LegendItemGroupSpace;

            var titleRect = new RectangleF(legendDimensions.LegendXPosition, writeableRect.Y, legendDimensions.LegendWidth, titleSize.Height);
            AddDrawableItem(titleRect, Properties.Resources.SummaryPage_TickmarkLegend, fontService.SummaryLegendTitle);

            // Grouping by tickmark text puts entries that share a symbol, such as the accepted and
            // declined fallback text of one type, together, and LegendItemGroupSpace is added
            // after each group.
            var groupedTickmarks = tickmarkLegendItems.GroupBy(d => d.Tickmark);
            foreach (var typeGroup in groupedTickmarks)
            {
                foreach (var tickmarkDescription in typeGroup)
                {
                    // Icon and description in a row share the tallest tickmark height, so each row
                    // advances by the same amount; the description starts after the widest
                    // tickmark plus IndentSpace so all descriptions line up.
                    var icon = new RectangleF(
                        legendDimensions.LegendXPosition,
                        writeableRect.Y + legendDimensions.LegendHeight,
                        legendDimensions.LegendWidth,
                        legendDimensions.LongestTickmarkHeight);

                    // Only the colour of the default stamp is used; the text drawn is the legend
                    // entry's own tickmark.
                    var tickmarkInfo = tickmarkStampService.GetDefaultStamp(tickmarkDescription.Type, tickmarkDescription.Status, "");
                    var iconfont = fontService.SummaryLegendItemIcon;
                    iconfont.Color = tickmarkInfo.Color;

                    AddDrawableItem(icon, tickmarkDescription.Tickmark, iconfont);


                    var description = new RectangleF(
                        legendDimensions.LegendXPosition + legendDimensions.LongestTickmark + settings.IndentSpace,
                        writeableRect.Y + legendDimensions.LegendHeight,
                        legendDimensions.LegendWidth,
                        legendDimensions.LongestTickmarkHeight);

                    AddDrawableItem(description, tickmarkDescription.Description, fontService.SummaryLegendItemDescription);

                    legendDimensions.LegendHeight += legendDimensions.LongestTickmarkHeight;
                }

                legendDimensions.LegendHeight += settings.LegendItemGroupSpace;
            }

            // Final extent of the legend, from the page top down to after the last group gap.
            legendRect = new RectangleF(
                        legendDimensions.LegendXPosition,
                        writeableRect.Y,
                        legendDimensions.LegendWidth,
                        legendDimensions.LegendHeight);
        }

        private void MeasureSummary(ReviewType reviewType, IEnumerable<ReviewItem> reviewItems, SizeF largestStamp)
        {
            if (!reviewItems.Any())
            {
                return;
            }

            // SectionSpace is added before each present section, on top of the LineSpace already
            // added after the previous item.
            NextYPosition += settings.SectionSpace;
            var text = pageHeaders[reviewType];

            var titleRect = GetDrawableRectF(text, fontService.SummarySectionHeader);

            AddDrawableItem(titleRect, text, fontService.SummarySectionHeader);
            NextYPosition += settings.LineSpace;

            // Because && binds tighter than ||, an item is listed if it is declined, or if it has
            // a non-empty comment that is not the filter pattern; accepted items without comments
            // are dropped.
            var notSkipedReviewItems = reviewItems.Where(r => r.Status == ReviewStatus.Declined
                || !string.IsNullOrEmpty(r.Comment) && !Regex.IsMatch(r.Comment, filterCommentRegex)).ToList();

            if (!notSkipedReviewItems.Any())
            {
                // When nothing remains, check sections show an indented all-correct line, while
                // the comment section keeps only its heading.
                if (reviewType != ReviewType.Comment)
                {
                    NextYPosition += settings.LineSpace;
                    // all tickmarks correct
                    text = Properties.Resources.Export_Summary_AllTickmarksCorrect;
                    var rect = GetDrawableRectF(text, fontService.SummaryText, true);


                    AddDrawableItem(rect, text, fontService.SummaryText);
                }

                return;
            }

            foreach (ReviewItem reviewItem in notSkipedReviewItems.OrderBy(r => r.PageNumber))
            {
                var stampInfo = GetStamp(reviewItem);

                var stampText = stampInfo.Text;
                // The stamp sits at the indent on the current line with the largest stamp's size,
                // and the description is placed right after it.
                var stampRect = new RectangleF(writeableRect.X + settings.IndentSpace, NextYPosition, largestStamp.Width, largestStamp.Height);

                // Measured with currentPage as the page offset; the drawing pass rebuilds this
                // text with the final page count.
                text = GetItemDescription(reviewItem, currentPage);
                var drawableRect = GetDrawableRectF(text, fontService.SummaryText, false, stampRect);

                // On a page break the description was moved to the top of the new page, so the
                // stamp is moved there too to stay on the same line.
                if (AddDrawableItem(drawableRect, text, fontService.SummaryText, false, reviewItem ))
                {
                    stampRect.Y = writeableRect.Y;
                }

                // Added after its description, so the stamp lands on the page the description
                // ended up on.
                var iconfont = fontService.SummaryIcon;
                iconfont.Color = stampInfo.Color;
                AddDrawableItem(stampRect, stampText, iconfont, true); // skip the increase line of stamp since goes side to side with description
            }
        }

        /// <summary>
        /// Records an item on the current page, first moving it to the top of the next page when
        /// its bottom passes the bottom margin; only Y changes, so an item taller than the whole
        /// area still overflows. Example: area Y 40, height 700 (bottom 740); a 14-high rect at Y
        /// 730 has bottom 744, so it goes to page 2 at Y 40 and NextYPosition becomes 54 plus
        /// LineSpace. Returns whether the break happened.
        /// </summary>
        private bool AddDrawableItem(RectangleF rect, string text, DrawableFontSettings fontSettings, bool skipIncreaseNextYPosition = false, ReviewItem reviewItem = null )
        {
            var pageBreak = false;

            if (rect.Bottom > writeableRect.Bottom)
            {
                currentPage++;
                NextYPosition = writeableRect.Y;
                rect.Y = NextYPosition;
                pageBreak = true;
            }

            var drawableItem = new SummaryDrawableItem(rect, text, fontSettings, reviewItem);
            if (drawableItemsByPage.ContainsKey(currentPage))
            {
                drawableItemsByPage[currentPage].Add(drawableItem);
            }
            else
            {
                drawableItemsByPage.Add(currentPage, new List<SummaryDrawableItem>() { drawableItem });
            }

            if (!skipIncreaseNextYPosition)
            {
                NextYPosition += rect.Height + settings.LineSpace;
            }

            return pageBreak;
        }

        /// <summary>
        /// Measures the string and returns a new rectangle witht the adjusted size 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="fontSetting"></param>
        /// <param name="indent"></param>
        /// <param name="iconRect"></param>
        /// <returns></returns>
        private RectangleF GetDrawableRectF(string text, DrawableFontSettings fontSetting, bool indent = false, RectangleF iconRect = default)
        {
            // X and width depend on whether a stamp rectangle is passed. The full area height is
            // offered for measuring and only the measured height is kept, so the result is as wide
            // as the column and as tall as the text.
            var rectx = GetDrawableRectX(indent, iconRect);
            var width = GetDrawableRectWidth(iconRect);

            var drawableRect = new RectangleF(rectx, NextYPosition, width, writeableRect.Height);
            var measuredSize = documentProcessor.MeasureString(writeablePage, text, drawableRect, fontSetting.Font);

            drawableRect = GetProvisionalRectF(measuredSize, drawableRect);

            return drawableRect;
        }

        /// <summary>
        /// Width of a text column. With a stamp on page 1 while the top is still within the
        /// legend's height, the column ends IndentSpace before the legend: legend X 400, stamp X
        /// 50, width 20, indent 10 gives 400 − 80 = 320, ending at 390. With a stamp elsewhere, the
        /// column runs from the stamp's right edge to the right margin, since the stamp starts at X
        /// + IndentSpace. Without a stamp the full width is used.
        /// </summary>
        private float GetDrawableRectWidth(RectangleF iconRect)
        {
            var width = writeableRect.Width;

            if (iconRect != default && legendRect != default && NextYPosition <= legendRect.Y + legendRect.Height && currentPage == 1)
            {
                return legendRect.X - (iconRect.X + iconRect.Width + settings.IndentSpace);
            }

            if (iconRect != default)
            {
                return writeableRect.Width - iconRect.Width - settings.IndentSpace;
            }

            return width;
        }

        /// <summary>
        /// Returns the X position for a default rect, with indent, or for an icon
        /// </summary>
        /// <param name="indent"></param>
        /// <param name="iconRectangle"></param>
        /// <returns></returns>
        private float GetDrawableRectX(bool indent, RectangleF iconRectangle)
        {
            var rectx = writeableRect.X;

            if (indent)
            {
                rectx = writeableRect.X + settings.IndentSpace;
            }

            // A stamp rectangle overrides the indent, and the text starts right at the stamp's
            // right edge.
            if (iconRectangle != default)
            {
                rectx = iconRectangle.X + iconRectangle.Width;
            }

            return rectx;
        }
        /// <summary>
        /// Keeps position and width and takes only the measured height.
        /// </summary>
        private RectangleF GetProvisionalRectF(SizeF provisionalStringSize, RectangleF drawableRect)
        {
            return new RectangleF(drawableRect.X, drawableRect.Y, drawableRect.Width, provisionalStringSize.Height);
        }

        #endregion

        #region Tickmarks Summary Drawing / GetLegend

        /// <summary>
        /// Adds one entry per built-in type and status that occurs among items without custom text,
        /// using the default stamp's text or a fixed fallback when that is empty. It then adds one
        /// entry per distinct custom text and status pair among items with custom text. The order
        /// here is the order rows appear within their groups.
        /// </summary>
        private List<TickmarkLegendItem> GetTickmarkLegendItems(IEnumerable<ReviewItem> reviewItems)
        {
            var legends = new List<TickmarkLegendItem>();
            var maReviewItems = reviewItems.Where(r => r.Type == ReviewType.MathematicalAccuracy && string.IsNullOrEmpty(r.CustomText));
            var icReviewItems = reviewItems.Where(r => r.Type == ReviewType.InternalConsistency && string.IsNullOrEmpty(r.CustomText));
            var pyReviewItems = reviewItems.Where(r => r.Type == ReviewType.PreviousYearConsistency && string.IsNullOrEmpty(r.CustomText));

            if (maReviewItems.Any(r => r.Status == ReviewStatus.Accepted))
            {
                var stampInfo = tickmarkStampService.GetDefaultStamp(ReviewType.MathematicalAccuracy, ReviewStatus.Accepted, "");
                var text = string.IsNullOrEmpty(stampInfo.Text) ? "⋀ <" : stampInfo.Text;
                legends.Add(new TickmarkLegendItem(text, "Mathematically correct", ReviewStatus.Accepted, ReviewType.MathematicalAccuracy));
            }

            if (maReviewItems.Any(r => r.Status == ReviewStatus.Declined))
            {
                var stampInfo = tickmarkStampService.GetDefaultStamp(ReviewType.MathematicalAccuracy, ReviewStatus.Declined, "");
                var text = string.IsNullOrEmpty(stampInfo.Text) ? "⋀ <" : stampInfo.Text;
                legends.Add(new TickmarkLegendItem(text, "Mathematically incorrect", ReviewStatus.Declined, ReviewType.MathematicalAccuracy));
            }

            if (icReviewItems.Any(r => r.Status == ReviewStatus.Accepted))
            {
                var stampInfo = tickmarkStampService.GetDefaultStamp(ReviewType.InternalConsistency, ReviewStatus.Accepted, "");
                var text = string.IsNullOrEmpty(stampInfo.Text) ? "IC" : stampInfo.Text;
                legends.Add(new TickmarkLegendItem(text, "Internally consistent", ReviewStatus.Accepted, ReviewType.InternalConsistency));
            }

            if (icReviewItems.Any(r => r.Status == ReviewStatus.Declined))
            {
                var stampInfo = tickmarkStampService.GetDefaultStamp(ReviewType.InternalConsistency, ReviewStatus.Declined, "");
                var text = string.IsNullOrEmpty(stampInfo.Text) ? "IC" : stampInfo.Text;
                legends.Add(new TickmarkLegendItem(text, "Internally inconsistent", ReviewStatus.Declined, ReviewType.InternalConsistency));
            }

            if (pyReviewItems.Any(r => r.Status == ReviewStatus.Accepted))
            {
                var stampInfo = tickmarkStampService.GetDefaultStamp(ReviewType.PreviousYearConsistency, ReviewStatus.Accepted, "");
                var text = string.IsNullOrEmpty(stampInfo.Text) ? "PY" : stampInfo.Text;
                legends.Add(new TickmarkLegendItem(text, "Prior Year consistent", ReviewStatus.Accepted, ReviewType.PreviousYearConsistency));
            }

            if (pyReviewItems.Any(r => r.Status == ReviewStatus.Declined))
            {
                var stampInfo = tickmarkStampService.GetDefaultStamp(ReviewType.PreviousYearConsistency, ReviewStatus.Declined, "");
                var text = string.IsNullOrEmpty(stampInfo.Text) ? "PY" : stampInfo.Text;
                legends.Add(new TickmarkLegendItem(text, "Prior Year inconsistent", ReviewStatus.Declined, ReviewType.PreviousYearConsistency));
            }

            // For Custom Tickmarks that were used and are not in the legend yet
            foreach (var usedCustomTickmark in reviewItems.Where(r => !string.IsNullOrEmpty(r.CustomText)))
            {
                // Duplicates are judged by tickmark text and status only, so the same custom text
                // with the same status under another type adds no second entry, and a match
                // against a built-in entry also skips it.
                if (legends.Any(t => t.Tickmark == usedCustomTickmark.CustomText && t.Status == usedCustomTickmark.Status))
                {
                    continue;
                }

                var customTickmarkInfo = tickmarkStampService.GetCustomStampByTextAndColor(usedCustomTickmark);

                // Without a matching custom stamp, the description falls back to the resource
                // text.
                legends.Add(new TickmarkLegendItem(usedCustomTickmark.CustomText,  customTickmarkInfo?.Name ?? Properties.Resources.SummaryPage_NoDescriptionAvailable, usedCustomTickmark.Status, usedCustomTickmark.Type));
            }

            return legends;
        }

        /// <summary>
        /// Sizes the legend from the widest tickmark, the widest description and the tallest
        /// tickmark among all entries, and sets X so the legend sits flush with the right margin.
        /// Height starts at 0 for the caller to accumulate. With no entries, the width is just
        /// IndentSpace.
        /// </summary>
        private LegendDimensions GetTickmarkLegendDimensions(List<TickmarkLegendItem> tickmarkLegendItems)
        {
            var longestTickmark = 0f;
            var longestLegend = 0f;
            var longestHeight = 0f;

            foreach (var item in tickmarkLegendItems)
            {
                var tickmarkSize = documentProcessor.MeasureString(writeablePage, item.Tickmark, writeableRect, fontService.SummaryLegendItemIcon.Font);
                var legendSize = documentProcessor.MeasureString(writeablePage, item.Description, writeableRect, fontService.SummaryLegendItemDescription.Font);

                if (tickmarkSize.Width > longestTickmark)
                {
                    longestTickmark = tickmarkSize.Width;
                }

                if (legendSize.Width > longestLegend)
                {
                    longestLegend = legendSize.Width;
                }

                if (tickmarkSize.Height > longestHeight)
                {
                    longestHeight = tickmarkSize.Height;
                }
            }

            var width = longestTickmark + settings.IndentSpace + longestLegend;
            var height = 0f;
            var x = writeableRect.X + writeableRect.Width - width;

            return new LegendDimensions(width, height, x, longestTickmark, longestHeight);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Picks the stamp with the greatest width and returns its whole size, so the height is
        /// that stamp's height, not necessarily the tallest. Every item is measured, including ones
        /// later filtered out of the sections.
        /// </summary>
        private SizeF GetLargestStampSize(IEnumerable<ReviewItem> reviewItems)
        {
            var largestStampSize = new SizeF(0, 0);
            foreach (var tickmark in reviewItems.Distinct())
            {
                var stampInfo = GetStamp(tickmark);
                var stampSize = documentProcessor.MeasureString(writeablePage, stampInfo.Text, writeableRect, fontService.SummaryIcon.Font);

                if (stampSize.Width > largestStampSize.Width)
                {
                    largestStampSize = stampSize;
                }
            }

            return largestStampSize;
        }


        private string GetItemDescription(ReviewItem reviewItem, int additionalPages)
        {
            // Fractional amounts get two decimals and whole ones none: 1234.5 gives "1,234.50" and
            // 1234 gives "1,234", with separators from the current culture.
            var amount = ((reviewItem.Amount % 1) != 0)
                ? $"{reviewItem.Amount:#,##0.00}"
                : $"{reviewItem.Amount:#,##0}";

            var itemDesc = string.Empty;
            // Comment-status items show no amount. Example: target page 3, offset 2, amount 1234,
            // comment "x" gives "Page 5 (1,234): x".
            if (reviewItem.Status == ReviewStatus.Comment)
            {
                itemDesc = $"Page {reviewItem.Target.PageNumber + additionalPages}" + (!string.IsNullOrWhiteSpace(reviewItem.Comment) ? ": " + reviewItem.Comment : "");
            }
            else
            {
                itemDesc = $"Page {reviewItem.Target.PageNumber + additionalPages} ({amount})" + (!string.IsNullOrWhiteSpace(reviewItem.Comment) ? ": " + reviewItem.Comment : "");
            }

            return itemDesc;
        }

        /// <summary>
        /// Tries the stamp tied to the item first and, if that returns null, falls back to a lookup
        /// by type, status and orientation.
        /// </summary>
        private TickmarkStampInfo GetStamp(ReviewItem reviewItem)
        {
            var stampInfo = tickmarkStampService.GetStampForTickmark(reviewItem);
           
            if (stampInfo == null)
            {
                stampInfo = tickmarkStampService.GetStampByReviewParams(reviewItem.Type, reviewItem.Status, reviewItem.Orientation);
            }

            return stampInfo;
        }

        /// <summary>
        /// Takes the last numberOfPages pages, reverses them and inserts each at index 0, which
        /// restores their order at the front. Example: [A, B, S1, S2] with 2 gives [S2, S1]; after
        /// S2 the list is [S2, A, B, S1], and after S1 it is [S1, S2, A, B].
        /// </summary>
        private void MoveSummaryPageToStart(int numberOfPages)
        {
            var cantOfpages = documentProcessor.Document.Pages.Count;

            var summaryPages = documentProcessor.Document.Pages.ToList().GetRange(cantOfpages - numberOfPages, numberOfPages);
            summaryPages.Reverse();
            foreach (var pdfPage in summaryPages)
            {
                documentProcessor.Document.Pages.Remove(pdfPage);
                documentProcessor.Document.Pages.Insert(0, pdfPage);
            }
        }

        /// <summary>
        /// Insets the crop box by Margin on each side: a 612 × 792 box with margin 36 gives (36,
        /// 36, 540, 720).
        /// </summary>
        private RectangleF SetWriteableRect(PdfPage page)
        {
            return new RectangleF(
                settings.Margin,
                settings.Margin,
                Convert.ToSingle(page.CropBox.Width) - settings.Margin * 2,
                Convert.ToSingle(page.CropBox.Height) - settings.Margin * 2);
        }

        /// <summary>
        /// A new page copies the crop box of the second page when there is one and otherwise the
        /// first, so the document needs at least one page. Once the first summary page exists the
        /// count is above one, so later pages copy page index 1.
        /// </summary>
        private PdfPage CreateNewPage(DocumentProcessor processor)
        {
            PdfPage workingPage;
            if (processor.Document.Pages.Count() > 1)
            {
                workingPage = processor.AddNewPage(processor.Document.Pages[1].CropBox);
            }
            else
            {
                workingPage = processor.AddNewPage(processor.Document.Pages[0].CropBox);
            }

            return workingPage;
        }

        #endregion

    }
}
