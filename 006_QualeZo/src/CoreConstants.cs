using System.Collections.Generic;
using System.Drawing;

namespace QualeZo
{
    /// <summary>
    /// Constants shared by the PDF, drawing and import code.
    /// </summary>
    public static class CoreConstants
    {
        /// <summary>
        /// PDF user-space units (points) per inch.
        /// </summary>
        public const int StandardDPI = 72;

        /// <summary>
        /// Points per centimetre.
        /// </summary>
        public const float PixelsPerCM = StandardDPI / 2.54f;

        /// <summary>
        /// How near (in pixels) the mouse must be to select an arrow's end point.
        /// </summary>
        public const int PointInRangeDistance = 8;

        public static readonly char[] CurrencySymbols = { '$', '€', '£', '¥', '₩', '₹', '₽', '₺', '₪', '₫', '₱', '₦', '฿', '¢', '₴', '₸', '₡' };

        /// <summary>
        /// File extensions (lower case, no dot) never converted to PDF on import.
        /// </summary>
        public static readonly HashSet<string> ForbiddenImportExtensions = new HashSet<string>
        {
            "exe", "dll", "bat", "cmd", "com", "msi", "scr", "ps1", "vbs", "js", "jar", "lnk", "zip", "rar", "7z"
        };

        /// <summary>
        /// Producer names written into PDFs that got a text layer from OCR.
        /// </summary>
        public const string IxdeLiaOcrAppendProducer = "IxdeLia | OCR Append";
        public const string IxdeLiaOcrOverwriteProducer = "IxdeLia | OCR Overwrite";

        public static readonly Color MARKUP_DEFAULT_RED_COLOR = Color.FromArgb(255, 0, 0);
    }
}
