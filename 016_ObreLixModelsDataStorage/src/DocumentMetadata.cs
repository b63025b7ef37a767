using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Document metadata to hold document information
    /// </summary>
    [XmlRoot]
    public class DocumentMetadata
    {
        /// <summary>
        /// ID of the document
        /// </summary>
        /// <remarks>This is a GUID formatted as a "D" string</remarks>
        [XmlAttribute] 
        public string Id { get; set; }

        /// <summary>
        /// Hash of the original document at the time of import
        /// </summary>
        [XmlAttribute] 
        public string OriginalDocumentHash { get; set; }

        /// <summary>
        /// Display name of the document
        /// </summary>
        /// <remarks>This is derived from the full file path</remarks>
        [XmlAttribute] 
        public string DisplayName { get; set; }

        /// <summary>
        /// Path of the document in the data storage
        /// </summary>
        [XmlAttribute] 
        public string DocumentPath { get; set; }

        /// <summary>
        /// Full file path at the time of import
        /// </summary>
        [XmlAttribute] 
        public string OriginalDocumentPath { get; set; }

        /// <summary>
        /// The date and time the document was imported 
        /// </summary>
        [XmlAttribute] public DateTime ImportedAt { get; set; }

        /// <summary>
        /// Collection of page rotations per imported page
        /// </summary>
        [XmlArray, XmlArrayItem("PageRotation")]
        public List<PageAndRotation> PageRotations { get; set; }
    }

    /// <summary>
    /// Holds information about a page's rotation
    /// </summary>
    public class PageAndRotation
    {
        /// <summary>
        /// Page number
        /// </summary>
        [XmlAttribute]
        public int PageNumber { get; set; }

        /// <summary>
        /// Page rotation
        /// </summary>
        [XmlAttribute]
        public double Rotation { get; set; }
    }
}
