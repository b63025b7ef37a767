/*
 * Holds the shared XML attributes of legacy snips: id, page number and the rectangle corners. The
 * base class fills these from the DefaultValue attributes, so an element read without an attribute
 * gets -1 or a new Guid instead of zero. XmlSerializer does not write a member whose value equals
 * its DefaultValue, so a -1 coordinate is left out of the XML.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    public abstract class LegacyBaseSnipDao : LegacyXmlBase, IDao
    {
        /// <summary>
        /// The base constructor has already applied the defaults, and these assignments replace
        /// them.
        /// </summary>
        protected LegacyBaseSnipDao(Guid id, int pageNumber, float x1, float x2, float y1, float y2)
        {
            Id = id;
            PageNumber = pageNumber;
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
        }

        protected LegacyBaseSnipDao()
        {
            // used for serialization
        }

        [XmlAttribute("guid")]
        [DefaultValue("default_guid")]
        public Guid Id { get; set; }

        [XmlAttribute("pageNumber")]
        [DefaultValue(-1)]
        public int PageNumber { get; set; }

        [XmlAttribute("x1")]
        [DefaultValue(-1)]
        public float X1 { get; set; }

        [XmlAttribute("x2")]
        [DefaultValue(-1)]
        public float X2 { get; set; }

        [XmlAttribute("y1")]
        [DefaultValue(-1)]
        public float Y1 { get; set; }

        [XmlAttribute("y2")]
        [DefaultValue(-1)]
        public float Y2 { get; set; }
    }
}
