/*
 * Concrete ranged snip with no fields of its own; XmlRoot names its element snip when it is
 * serialized as the root.
 */
using System;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    [XmlRoot("snip")]
    public class LegacySnipDao : LegacyRangedSnipDao
    {
        public LegacySnipDao(Guid id, string type, string name, int pageNumber, float x1, float x2, float y1, float y2,
            bool deleted) : base(id, type, name, pageNumber, x1, x2, y1, y2, deleted)
        {
        }

        private LegacySnipDao()
        {
        }
    }
}
