using System.Xml.Serialization;
using IxdeLia.Index.Processor.Models;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Adds the index text and type as attributes on top of the inherited location attributes.
    /// </summary>
    [XmlRoot]
    public class IndexedItemLocation : ItemLocation
    {        
        /// <summary>
        /// Gets or sets the index text.
        /// </summary>
        [XmlAttribute]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the index type.
        /// </summary>
        /// <value>The index type.</value>
        [XmlAttribute]
        public IndexType IndexType { get; set; }
    }
}
