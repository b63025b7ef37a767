/*
 * Writable sum rectangle with fixed colours whose CombinedText joins the texts of its root snip
 * and the root's direct children into one addition formula.
 */
using IxdeLia.Serialization.Xml.Attributes;
using System;
using System.Drawing;
using System.Linq;

namespace QualeZo.Models
{
    public class SumSnip : Snip
    {
        public override bool Writable => true;

        public SumSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2) : 
            base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {
        }

        public override Color SnipColor()
        {
            return Color.FromArgb(255, 255, 204, 0);
        }

        public override Color SnipBorderColor()
        {
            return Color.FromArgb(255, 230,184,0);
        }

        public override Color CellTextColor()
        {
            return Color.FromArgb(255, 156, 87,0);
        }

        public override Color CellInteriorColor()
        {
            return Color.FromArgb(255, 255,235,156);
        }

        public override string CombinedText()
        {
            // Null or empty texts become "0" so every operand is present; e.g. a root "12" with
            // children "" and "5" gives "12 + 0 + 5".
            var allValues = RootSnip().GetAllSnips().Select(sub => string.IsNullOrEmpty(sub.Text) ? "0" : sub.Text);
            var combined = string.Join(" + ", allValues);
            // If the root's text already starts with "=", the string is returned unchanged;
            // otherwise the example above becomes "= 12 + 0 + 5".
            if (combined.StartsWith("="))
            {
                return combined;
            }

            return "= " + combined;
        }
    }
}
