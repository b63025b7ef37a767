/*
 * Search-hit rectangle with fixed colours: a static fill that needs no instance, a different fill
 * while Selected, and fixed border and cell colours.
 */
using System;
using System.Drawing;

namespace QualeZo.Models
{
    public class SearchSnip : Snip
    {
        public SearchSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2) : 
            base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {
        }

        public bool ExactMatch { get; set; }

        public static Color SnipColorStatic()
        {
            return Color.Yellow;
        }

        public override Color SnipColor()
        {
            // Selected hits use a separate ARGB fill; unselected hits use the shared static
            // colour.
            if (Selected)
                return Color.FromArgb(255, 217, 211, 64);

            return SnipColorStatic();
        }

        public override Color SnipBorderColor()
        {
            return Color.DarkGoldenrod;
        }
        
        /// <summary>
        /// The cell text and interior colours are the same values SumSnip uses.
        /// </summary>
        public override Color CellTextColor()
        {
            return Color.FromArgb(255, 156, 87, 0);
        }

        public override Color CellInteriorColor()
        {
            return Color.FromArgb(255, 255, 235, 156);
        }
    }
}
