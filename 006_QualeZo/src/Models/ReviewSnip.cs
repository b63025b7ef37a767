/*
 * Review-type rectangle whose fill and border colours depend on its ReviewType, and which writes
 * that type into its serialized XML element.
 */
using IxdeLia.Serialization.Xml.Attributes;
using System;
using System.Drawing;
using System.Xml.Linq;
using QualeZo.Interfaces;


namespace QualeZo.Models
{
    public class ReviewSnip : Snip
    {
        public int Angle { get; set; }

        /// <summary>
        /// Attribute name that AddSubTypeXML uses to store the ReviewType as its enum name.
        /// </summary>
        [XMLAttrAttribute]
        public static readonly string XMLAttributeReviewType = "reviewtype";

        public ReviewType ReviewType { get; set; }

        public ReviewSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2) : base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {
        }

        public override Color SnipColor()
        {
            if (ReviewType == ReviewType.None)
            {
                ReviewType = GetReviewType();
            }

            // Only MathematicalAccuracy gets its own ARGB fill; the two consistency cases and any
            // other value all end in Color.Blue.
            switch (ReviewType)
            {
                case ReviewType.MathematicalAccuracy:
                    return Color.FromArgb(255, 217, 211, 64);
                case ReviewType.InternalConsistency:
                    return Color.Blue;
                case ReviewType.PreviousYearConsistency:
                    return Color.Blue;
            }

            return Color.Blue;
        }

        public override Color SnipBorderColor()
        {
            // MathematicalAccuracy gets a separate border colour; every other type reuses the fill
            // from SnipColor, so its fill and border match.
            switch (ReviewType)
            {
                case ReviewType.MathematicalAccuracy:
                    return Color.FromArgb(255, 230, 184, 0);
                case ReviewType.InternalConsistency:
                case ReviewType.PreviousYearConsistency:
                    return SnipColor();
            }

            return SnipColor();
        }

        public override XElement AddSubTypeXML(System.Xml.Linq.XElement element)
        {
            // Writes the enum name, e.g. "InternalConsistency"; a null element is passed through
            // and returned as null.
            element?.SetAttributeValue(XMLAttributeReviewType, ReviewType.ToString());
            
            return element;
        }

        private ReviewType GetReviewType()
        {
            return ReviewType.None;
        }

    }
}
