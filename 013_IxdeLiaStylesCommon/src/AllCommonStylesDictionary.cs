/*
 * Loads a WPF resource dictionary from the IxdeLia.Styles.Common assembly and exposes chosen
 * entries as typed, read-only properties, so callers get theme fonts, colors and brushes without
 * looking up keys. The constructor does all the work: it sets the dictionary's Source, which reads
 * the XAML, then casts each named entry into its property. Nothing sets the properties later, so
 * each instance keeps the values read when it was built.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace IxdeLia.Styles.Common
{
    public class AllCommonStylesDictionary
    {
        /// <summary>
        /// Set only in the constructor; a missing "MainFontFamily" key leaves it null, because
        /// casting null to a reference type succeeds.
        /// </summary>
        public FontFamily MainFontFamily { get; private set; }
        /// <summary>
        /// Color is a value type, so if the key for any Color property is missing, casting the null
        /// lookup result throws and the constructor fails.
        /// </summary>
        public Color WindowsBlueColor { get; private set; }
        public Color GreyUltraLightColor { get; private set; }
        public Color Grey70Color { get; private set; }
        public Color GreyColor { get; private set; }
        public Color DeclineColor { get; private set; }
        public Color AcceptedColor { get; private set; }
        public Color ContextItemHighlightColor { get; private set; }

        public Color TablePurpleColor { get; private set; }
        public Color TableSuggestionColor { get; private set; }
        public Color TableSuggestion30Color { get; private set; }
        public Color TableSuggestion20Color { get; private set; }
        public Color TableSuggestion10Color { get; private set; }

        public Color BorderTickmarkColor { get; private set; }
        public Color SelectionBoxFillColor { get; private set; }
        public SolidColorBrush MarkupToolbarGreyColorBrush { get; private set; }
        public SolidColorBrush MarkupToolbarRedColorBrush { get; private set; }
        public SolidColorBrush MarkupToolbarOrangeColorBrush { get; private set; }
        public SolidColorBrush MarkupToolbarGreenColorBrush { get; private set; }
        public SolidColorBrush MarkupToolbarBlueColorBrush { get; private set; }
        public SolidColorBrush MarkupToolbarBlackColorBrush { get; private set; }
        public SolidColorBrush MarkupToolbarWhiteColorBrush { get; private set; }
        /// <summary>
        /// Holds the loaded dictionary; in this class it is read only inside the constructor.
        /// </summary>
        private ResourceDictionary commonStyles;
        public AllCommonStylesDictionary()
        {
            var temp = Application.Current;
            // Assigning Source loads and parses the XAML at once, so a bad path or a malformed
            // file throws here, before any property is set.
            commonStyles = new ResourceDictionary
            {
                Source =
                new Uri("/IxdeLia.Styles.Common;component/AllCommonStyles.xaml", UriKind.RelativeOrAbsolute)
            };

            MainFontFamily = (FontFamily)commonStyles["MainFontFamily"];
            WindowsBlueColor = (Color)commonStyles["WindowsBlueColor"];
            GreyUltraLightColor = (Color)commonStyles["GreyUltraLightColor"];
            Grey70Color = (Color)commonStyles["Grey70Color"];
            GreyColor = (Color)commonStyles["GreyColor"];
            TablePurpleColor = (Color)commonStyles["TablePurpleColor"];
            TableSuggestionColor = (Color)commonStyles["TableSuggestionColor"];
            TableSuggestion30Color = (Color)commonStyles["TableSuggestion30Color"];
            TableSuggestion20Color = (Color)commonStyles["TableSuggestion20Color"];
            TableSuggestion10Color = (Color)commonStyles["TableSuggestion10Color"];
            // Three properties read keys with other names: DeclineColor from "ErrorColor",
            // AcceptedColor from "TickBlueColor" and ContextItemHighlightColor from
            // "ContextItemHighlightingColor"; renaming a key in the XAML must be matched in these
            // lines.
            DeclineColor = (Color)commonStyles["ErrorColor"];
            AcceptedColor = (Color)commonStyles["TickBlueColor"];
            ContextItemHighlightColor = (Color)commonStyles["ContextItemHighlightingColor"];
            BorderTickmarkColor = (Color)commonStyles["BorderTickmarkColor"];
            SelectionBoxFillColor = (Color)commonStyles["SelectionBoxFillColor"];
            // Like the font cast, each brush cast gives null for a missing key but throws
            // InvalidCastException if the entry has another type, such as a Color.
            MarkupToolbarGreyColorBrush = (SolidColorBrush)commonStyles["MarkupToolbarGreyColorBrush"];
            MarkupToolbarRedColorBrush = (SolidColorBrush)commonStyles["MarkupToolbarRedColorBrush"];
            MarkupToolbarOrangeColorBrush = (SolidColorBrush)commonStyles["MarkupToolbarOrangeColorBrush"];
            MarkupToolbarGreenColorBrush = (SolidColorBrush)commonStyles["MarkupToolbarGreenColorBrush"];
            MarkupToolbarBlueColorBrush = (SolidColorBrush)commonStyles["MarkupToolbarBlueColorBrush"];
            MarkupToolbarBlackColorBrush = (SolidColorBrush)commonStyles["MarkupToolbarBlackColorBrush"];
            MarkupToolbarWhiteColorBrush = (SolidColorBrush)commonStyles["MarkupToolbarWhiteColorBrush"];
        }
    }
}
