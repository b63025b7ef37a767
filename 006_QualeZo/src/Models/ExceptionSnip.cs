/*
 * Marks a region as an exception in a test-of-detail snip, with "X" as its default text, a red
 * snip color and matching cell colors.
 */
using System;
using QualeZo.Models.Snips;
using System.Drawing;

namespace QualeZo.Models
{
    public class ExceptionSnip: TestOfDetailSnipBase
    {
        public ExceptionSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2 ) : base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {
        }

        protected override string? DefaultText => "X";

        /// <summary>
        /// Static so the color can be read without an instance; SnipColor returns the same value.
        /// </summary>
        public static Color SnipColorStatic()
        {
            return Color.Red;
        }

        public override Color SnipColor()
        {
            return SnipColorStatic();
        }

        /// <summary>
        /// Opaque dark red text on a light pink cell fill.
        /// </summary>
        public override Color CellTextColor()
        {
            return Color.FromArgb(255, 156, 0, 6);
        }

        public override Color CellInteriorColor()
        {
            return Color.FromArgb(255, 255, 199, 206);
        }
    }

}
