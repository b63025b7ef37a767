/*
 * Marks a region used in a reference search, drawn in orange, with the same cell text and fill
 * colors as CommentSnip.
 */
using System;
using System.Drawing;

namespace QualeZo.Models
{
    public class ReferenceSearchSnip : Snip
    {
        public ReferenceSearchSnip(
            Guid guid,
            Guid documentId,
            string fileName,
            string snipName,
            int pageNumber,
            float x1,
            float y1,
            float x2,
            float y2) : base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {

        }

        /// <summary>
        /// Static so the color can be read without an instance; SnipColor returns the same value.
        /// </summary>
        public static Color SnipColorStatic()
        {
            return Color.Orange;
        }
        public override Color SnipColor()
        {
            return SnipColorStatic();
        }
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
