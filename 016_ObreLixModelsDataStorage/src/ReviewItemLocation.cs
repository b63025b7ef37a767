using System.Xml.Serialization;

namespace ObreLix.Models.DataStorage
{
    [XmlRoot]
    public class ReviewItemLocation : ItemLocation
    {
        /// <summary>
        /// ID of the review item. Used by PRIBEVIO
        /// </summary>
        [XmlAttribute]
        public string LocationId { get; set; }

        /// <summary>
        /// ID of the document to which review item belongs. Used by PRIBEVIO 
        /// </summary>
        [XmlAttribute]
        public string DocumentId { get; set; }

        /// <summary>
        /// Name of the document that stores this ReviewItem
        /// </summary>
        [XmlAttribute]
        public string DocumentFilename { get; set; }
    }
}
