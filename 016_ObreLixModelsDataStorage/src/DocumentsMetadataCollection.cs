using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Key and value pair that can be serialized
    /// </summary>
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        /// <summary>
        /// Parameterless constructor is required by XmlSerializer.
        /// </summary>
        public SerializableKeyValuePair() { }

        /// <summary>
        /// Key and Value are serialized as attributes, so both types must be simple types
        /// XmlSerializer can write as attribute text.
        /// </summary>
        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
         
        /// <summary>
        /// Generic Key
        /// </summary>
        [XmlAttribute]
        public TKey Key { get; set; }

        /// <summary>
        /// Generic value
        /// </summary>
        [XmlAttribute]
        public TValue Value { get; set; }
    }

    /// <summary>
    /// A top level object for the association between a project and the metadata of its documents
    /// </summary>
    [XmlRoot]
    public class DocumentsMetadataCollection
    {
        /// <summary>
        /// ID of the project containing the documents metadata
        /// </summary>
        [XmlElement]
        public string ProjectId { get; set; }

        /// <summary>
        /// Collection of document metadata in the project
        /// </summary>
        [XmlArray("DocumentsMetadata"), XmlArrayItem("DocumentMetadata")]
        public List<DocumentMetadata> DocumentsMetadata { get; set; }
    }
}
