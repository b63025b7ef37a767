/*
 * Abstract base for ranged snips that adds a name, a type and a deleted flag to LegacyBaseSnipDao;
 * XmlInclude lets a list typed to this base carry both table and plain snips, each marked with its
 * concrete type.
 */
using System;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    [XmlType("snip")]
    [XmlInclude(typeof(LegacyTableSnipDao))]
    [XmlInclude(typeof(LegacySnipDao))]
    [XmlRoot(Namespace = "http://ixdelia")]
    public abstract class LegacyRangedSnipDao : LegacyBaseSnipDao
    {
        /// <summary>
        /// Id, page number and coordinates go to the base in x1, x2, y1, y2 order.
        /// </summary>
        protected LegacyRangedSnipDao(
            Guid id,
            string type,
            string name,
            int pageNumber,
            float x1, float x2, float y1, float y2,
            bool deleted) : base(id, pageNumber, x1, x2, y1, y2)
        {
            Name = name;
            Type = type;
            Deleted = deleted;
        }

        protected LegacyRangedSnipDao()
        {
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("deleted")]
        public bool Deleted { get; set; }
    }
}
