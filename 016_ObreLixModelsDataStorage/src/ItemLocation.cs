/*
 * Holds an item's page number, four edge coordinates and rotation angle. XmlSerializer writes each
 * as an XML attribute, and IndexedItemLocation and ReviewItemLocation extend it with their own
 * attributes.
 */
using System.Xml.Serialization;

namespace ObreLix.Models.DataStorage
{
    [XmlRoot]
    public class ItemLocation
    {
        [XmlAttribute]
        public int PageNumber { get; set; }
        [XmlAttribute]
        public float Top { get; set; }
        [XmlAttribute]
        public float Left { get; set; }
        [XmlAttribute]
        public float Right { get; set; }
        [XmlAttribute]
        public float Bottom { get; set; }

        /// <summary>
        /// Gets the angle by which the item is rotated
        /// </summary>
        [XmlAttribute]
        public int Angle { get; set; }
    }
}
