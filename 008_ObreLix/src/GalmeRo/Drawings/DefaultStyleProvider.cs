/*
 * Supplies drawing colors: WPF colors come straight from a common styles dictionary, while
 * System.Drawing colors are either fixed ARGB values or dictionary colors converted with the
 * argument 63. The constructor creates the dictionary that every dictionary-based property reads.
 */
using IxdeLia.Styles.Common;
using IxdeLia.Wpf.Common.Extensions;

namespace GalmeRo.Drawings
{
    public class DefaultStyleProvider : IStyleProvider
    {
        private AllCommonStylesDictionary commonStyles;
        public System.Windows.Media.Color AcceptedColor => commonStyles.AcceptedColor;

        public System.Windows.Media.Color DeclinedColor => commonStyles.DeclineColor;

        public System.Windows.Media.Color ContextHighlightColor => commonStyles.ContextItemHighlightColor;

        public System.Windows.Media.Color Grey70 => commonStyles.Grey70Color;

        public System.Drawing.Color CalculationSelectionPenColor => System.Drawing.Color.FromArgb(255, 230, 184, 0);

        /// <summary>
        /// Alpha 16 of 255 keeps yellow's RGB but makes the fill nearly transparent.
        /// </summary>
        public System.Drawing.Color CalculationSelectionFillColor => System.Drawing.Color.FromArgb(16, System.Drawing.Color.Yellow.R, System.Drawing.Color.Yellow.G, System.Drawing.Color.Yellow.B);

        public System.Drawing.Color SelectionPenColor => commonStyles.BorderTickmarkColor.ToDrawingColor(63);

        public System.Drawing.Color SelectionFillColor => commonStyles.SelectionBoxFillColor.ToDrawingColor(63);

        public DefaultStyleProvider()
        {
            commonStyles = new AllCommonStylesDictionary();
        }

    }
}
