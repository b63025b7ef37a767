/*
 * Supplies the fonts and colours used to draw the exported summary: title, legend title, legend
 * descriptions and icons, body text, section headers and section icons. All of them use one font
 * face at three sizes: 8 for the legend, 11 for text and sections, and 14 for the title. Most
 * properties build their DrawableFontSettings on first read and keep it in a backing field, so
 * later reads return that same instance. SummaryLegendItemIcon and SummaryIcon instead build a new
 * one on every read. Colour alone separates some styles, such as the blue and red legend icons.
 */
using ObreLix.Interfaces;
using System.Drawing;

using ObreLix.Models.Settings;

namespace ObreLix.Services.Export
{
    public class DrawableFontService : IDrawableFontService
    {
        /// <summary>
        /// Every style below uses this face, including the icon styles that draw their glyphs as
        /// text, so changing it changes the whole summary.
        /// </summary>
        private const string fontName = "Segoe UI Symbol";
        /// <summary>
        /// Sizes use the Font constructor's default unit, points; only the summary title uses the
        /// largest size.
        /// </summary>
        private const int legendFontSize = 8;
        private const int textFontSize = 11;
        private const int headerFontSize = 14;

        #region Summary
        //Summary Header
        private global::ObreLix.Models.Settings.DrawableFontSettings summaryTitle;
        public DrawableFontSettings SummaryTitle
        {
            get
            {
                // Built once on the first read and cached; later reads return the same object.
                if (summaryTitle == null)
                {
                    var font = new Font(fontName, headerFontSize, FontStyle.Bold);
                    var color = Color.Black;
                    summaryTitle = new DrawableFontSettings(font, color);
                }
                return summaryTitle;
            }
        }

        //Legend Header
        private DrawableFontSettings summaryLegendTitle;
        public DrawableFontSettings SummaryLegendTitle
        {
            get
            {
                if (summaryLegendTitle == null)
                {
                    var font = new Font(fontName, legendFontSize, FontStyle.Bold);
                    var color = Color.Black;
                    summaryLegendTitle = new DrawableFontSettings(font, color);
                }
                return summaryLegendTitle;
            }
        }

        //Legend Section items
        private DrawableFontSettings summaryLegendItemDescription;
        public DrawableFontSettings SummaryLegendItemDescription
        {
            get
            {
                if (summaryLegendItemDescription == null)
                {
                    var font = new Font(fontName, legendFontSize, FontStyle.Regular);
                    var color = Color.Black;
                    summaryLegendItemDescription = new DrawableFontSettings(font, color);
                }
                return summaryLegendItemDescription;
            }
        }

        //Legend symbols
        public DrawableFontSettings SummaryLegendItemIcon
        {
            // Not cached: each read creates a new Font and settings object, bold at legend size in
            // blue, differing from the declined icon only in colour.
            get
            {
                return new DrawableFontSettings(new Font(fontName, legendFontSize, FontStyle.Bold), Color.Blue);
            }
        }

        /// <summary>
        /// Red counterpart of SummaryLegendItemIcon for declined items, but cached like the other
        /// styles.
        /// </summary>
        private DrawableFontSettings summaryLegendItemIconDeclined;
        public DrawableFontSettings SummaryLegendItemIconDeclined
        {
            get
            {
                if (summaryLegendItemIconDeclined == null)
                {
                    var font = new Font(fontName, legendFontSize, FontStyle.Bold);
                    var color = Color.Red;
                    summaryLegendItemIconDeclined = new DrawableFontSettings(font, color);
                }
                return summaryLegendItemIconDeclined;
            }
        }

        //Normal sections Color and Size, if not defined otherwise
        private DrawableFontSettings summaryText;
        public DrawableFontSettings SummaryText
        {
            get
            {
                if (summaryText == null)
                {
                    var font = new Font(fontName, textFontSize, FontStyle.Regular);
                    var color = Color.Black;
                    summaryText = new DrawableFontSettings(font, color);
                }
                return summaryText;
            }
        }

        //Summary Sections Headers
        private DrawableFontSettings summarySectionHeader;
        public DrawableFontSettings SummarySectionHeader
        {
            get
            {
                if (summarySectionHeader == null)
                {
                    // Same size as SummaryText, so section headers differ from body text only by
                    // being bold.
                    var font = new Font(fontName, textFontSize, FontStyle.Bold);
                    var color = Color.Black;
                    summarySectionHeader = new DrawableFontSettings(font, color);
                }
                return summarySectionHeader;
            }
        }

        //Summary section icons

        public DrawableFontSettings SummaryIcon
        {
            get
            {
                // Also rebuilt on every read; gray at body size sets section icons apart from the
                // black text.
                return new DrawableFontSettings(new Font(fontName, textFontSize, FontStyle.Regular), Color.Gray);
            }
        }
        #endregion
    }
}
