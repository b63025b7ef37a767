/*
 * Writable selection rectangle whose fill is one fixed ARGB colour, exposed statically so callers
 * can get it without a snip instance.
 */
using System;
using System.Drawing;

namespace QualeZo.Models
{
    public class SelectionSnip : Snip
    {

        public override bool Writable => true;

        public SelectionSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2) : 
            base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {
        }

        public static Color SnipColorStatic()
        {
            return Color.FromArgb(255, 196, 196, 196);
        }

        public override Color SnipColor()
        {
            return SnipColorStatic();
        }
    }
}
