/*
 * XML-serialisable review data: Suggestion and Tickmark add flags, text and location to
 * ReviewItemBase, and Version bundles lists of them with the ids of two documents. The document
 * objects carry XmlIgnore, so only the GUID attributes are stored, and a deserialised Version has
 * null document properties until code assigns them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using QualeZo.FinancialStatements;
using QualeZo.Models;
using QualeZo.Models.Documents;
using IxdeLia.Index.Processor.Models;

namespace ObreLix.Models.DataStorage
{
    [XmlRoot]
    public class Suggestion : ReviewItemBase
    {
        /// <summary>
        /// A public field rather than a property; XmlSerializer still writes it as an attribute.
        /// </summary>
        [XmlAttribute]
        public bool IsRemoved;
    }

    [XmlRoot]
    public class Tickmark : ReviewItemBase
    {
        /// <summary>
        /// Written as an element, not an attribute, because a location is a complex type and XML
        /// attributes hold only simple values.
        /// </summary>
        [XmlElement]
        public ReviewItemLocation TickmarkLocation { get; set; }

        [XmlAttribute]
        public bool IsOriginalSuggestion { get; set; }

        [XmlAttribute]
        public bool NotTransferred { get; set; }

        [XmlAttribute]
        public ReviewStatus OriginalStatus { get; set; }

        [XmlAttribute]
        public ReviewOrientation Orientation { get; set; }

        [XmlAttribute]
        public bool Resolved { get; set; }

        [XmlAttribute]
        public string CustomText { get; set; }

        [XmlAttribute]
        public string Text { get; set; }
    }

    [XmlRoot]
    public class Version
    {
        [XmlAttribute]
        public string DateCreated { get; set; }

        [XmlAttribute]
        public string DateUpdated { get; set; }

        [XmlArray("Suggestions")]
        [XmlArrayItem("Suggestion")]
        public List<Suggestion> Suggestions { get; set; }

        [XmlArray("Findings")]
        [XmlArrayItem("Tickmark")]
        public List<Tickmark> Findings { get; set; }

        [XmlArray("NotTransferred")]
        [XmlArrayItem("Tickmark")]
        public List<Tickmark> NotTransferred { get; set; }

        /// <summary>
        /// The property is named Comment, but its XML array element is Comments.
        /// </summary>
        [XmlArray("Comments")]
        [XmlArrayItem("Tickmark")]
        public List<Tickmark> Comment { get; set; }

        /// <summary>
        /// Items are named Tickmark in XML even though their type is InternalConsistencyReference,
        /// so reading must use the same names.
        /// </summary>
        [XmlArray("References")]
        [XmlArrayItem("Tickmark")]
        public List<InternalConsistencyReference> InternalConsistencyReviewItemsReferences { get; set; }

        [XmlIgnore]
        public IDocument CurrentYearDocument { get; set; }

        [XmlIgnore]
        public IDocument PriorYearDocument { get; set; }

        [XmlAttribute]
        public string CurrentYearDocumentGuid { get; set; }

        /// <summary>
        /// Written as an attribute; a version without a set value stores None.
        /// </summary>
        [XmlAttribute]
        public Enums.OcrType DocumentOcrType { get; set; }

        [XmlAttribute]
        public string PriorYearDocumentGuid { get; set; }

        [XmlAttribute]
        public string VersionId { get; set; }

        /// <summary>
        /// Persists the filter value.
        /// </summary>
        [XmlAttribute]
        public long MAFilterValue { get; set; }
    }
}
