using System;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    /// <summary>
    /// Redaction area with position only: it has no name, type or deleted flag.
    /// Written as a "redaction" element; it keeps only the shared position attributes.
    /// </summary>
    [XmlType("redaction")]
    public class LegacyRedactionSnipDao : LegacyBaseSnipDao
    {
        public LegacyRedactionSnipDao(Guid id, int pageNumber, float x1, float x2, float y1, float y2)
            : base(id, pageNumber, x1, x2, y1, y2)
        {
        }

        /// <summary>
        /// Parameterless constructor kept for XML deserialization.
        /// </summary>
        private LegacyRedactionSnipDao()
        {
            // used for serialization
        }
    }
}
