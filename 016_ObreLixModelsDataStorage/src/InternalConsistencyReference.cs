using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Serialized with Amount as an attribute and each reference as a repeated element.
    /// </summary>
    [XmlRoot]
    public class InternalConsistencyReference
    {
        /// <summary>
        /// Decimal value of the total of references
        /// </summary>
        [XmlAttribute]
        public decimal Amount { get; set; }
        /// <summary>
        /// Each entry becomes its own element directly under the root, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement]
        public List<IndexedItemLocation> References { get; set; }
    }
}
