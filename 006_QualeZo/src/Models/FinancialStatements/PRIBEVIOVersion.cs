/*
 * Holds one saved version that ties a current-year and an optional prior-year document to a
 * ReviewItemStorage, and converts the version to and from XML. ToXML sets attributes for the
 * timestamps, the file names of the documents that are set, and the storage's filter value.
 * XMLChildren names the child groups that hold review items and suggestions. FromXMLGroup builds a
 * GroupNode from a group element, keeps its guid and adds each child that FromXML parses, skipping
 * any that come back null. FromXML finds documents by lower-cased file name, and reads review
 * items only when the current-year document is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Interfaces;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ReviewItemSuggestion = QualeZo.Models.FinancialStatements.ReviewItems.ReviewItemSuggestion;

namespace QualeZo.Models.FinancialStatements
{
    public class PRIBEVIOVersion : Serializable
    {
        public static readonly string GroupXMLName = "versions";
        public static readonly string XMLName = "version";

        [XMLAttrAttribute]
        public static readonly string XMLAttributeDateCreated = "date-created";

        [XMLAttrAttribute]
        public static readonly string XMLAttributeDateUpdated = "date-updated";

        [XMLAttrAttribute]
        public static readonly string XMLAttributeCurrentYear = "current-year";

        [XMLAttrAttribute]
        public static readonly string XMLAttributePriorYear = "prior-year";

        [XMLAttrAttribute]
        public static readonly string XMLAttributeFilteringAmount = "filter-amount";

        /// <summary>
        /// Review items and suggestions each get three child groups: the plain one, a removed one
        /// and a non-transferable one.
        /// </summary>
        public override string[] XMLChildren => new string[]
        {
            ReviewItem.GroupXMLName,
            ReviewItem.GroupXMLNameRemoved,
            ReviewItem.GroupXMLNameNonTransferable,

            ReviewItemSuggestion.GroupXMLName,
            ReviewItemSuggestion.GroupXMLNameRemoved,
            ReviewItemSuggestion.GroupXMLNameNonTransferable
        };

        /// <summary>
        /// Both timestamps start as the construction time, and the constructor replaces them only
        /// when a non-default date is passed.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public DateTime UpdatedAt { get; set; } = DateTime.Now;
        public IDocument CurrentYearDocument { get; set; }
        public IDocument PriorYearDocument { get; set; }
        /// <summary>
        /// The storage is created once in the constructor and gets this version as its parent,
        /// along with the logger and the filter value; the private setter stops it being replaced.
        /// </summary>
        public ReviewItemStorage ReviewItemStorage { get; private set; }

        public PRIBEVIOVersion(Serializable parent, IFSSMetricLogger metricLogger, DateTime createdDate = default(DateTime), DateTime updatedDate = default(DateTime), string guid = null, int filterValue = 0)
            : base(parent, guid)
        {
            // default(DateTime) stands for "not given", so passing DateTime.MinValue explicitly
            // also leaves the construction time in place.
            if (createdDate != default(DateTime))
                this.CreatedAt = createdDate;
            if (updatedDate != default(DateTime))
                this.UpdatedAt = updatedDate;
            this.ReviewItemStorage = new ReviewItemStorage(this, metricLogger, filterValue);
        }

        public override XElement ToXML()
        {
            var element = new XElement(XMLName);

            // FromXML reads this round-trip "o" text back with DateTime.Parse.
            element.SetAttributeValue(XMLAttributeDateCreated, this.CreatedAt.ToString("o")); // ISO8601 format
            element.SetAttributeValue(XMLAttributeDateUpdated, this.UpdatedAt.ToString("o")); // ISO8601 format

            // A document is stored by file name only, and a missing document leaves the attribute
            // out; FromXML then leaves the property null.
            if (this.CurrentYearDocument != null)
            {
                element.SetAttributeValue(XMLAttributeCurrentYear, this.CurrentYearDocument.FileName);
            }

            if (this.PriorYearDocument != null)
            {
                element.SetAttributeValue(XMLAttributePriorYear, this.PriorYearDocument.FileName);
            }

            // The integer is written as text; FromXML turns a missing or non-integer value into 0.
            element.SetAttributeValue(XMLAttributeFilteringAmount, this.ReviewItemStorage.FilterValue);

            return element;
        }

        public static GroupNode<PRIBEVIOVersion> FromXMLGroup(Serializable parent, XElement groupElement, IDictionary<string, Document> documents, IFSSMetricLogger metricLogger)
        {
            var root = new GroupNode<PRIBEVIOVersion>(GroupXMLName, XMLName, parent);

            // A null group element gives an empty group node rather than an exception.
            if (groupElement != null)
            {
                // Keep the guid of the version items.
                var guid = groupElement?.Attribute("guid")?.Value;
                // new Guid throws FormatException on a malformed value, and nothing here catches
                // it, so the whole group load fails.
                if (guid != null)
                    root.Guid = new Guid(guid);

                foreach (var pribevioElement in groupElement.Elements())
                {
                    var pribevio = FromXML(root, pribevioElement, documents, metricLogger);
                    // FromXML returns null after logging any exception, so a broken version
                    // element is dropped while its siblings still load.
                    if (pribevio != null)
                        root.Add(pribevio);
                }
            }

            return root;
        }

        public static PRIBEVIOVersion FromXML(Serializable parent, XElement element, IDictionary<string, Document> documents, IFSSMetricLogger metricLogger)
        {
            try
            {
                var guid = element.Attribute("guid")?.Value;
                var createdDateStr = element.Attribute(XMLAttributeDateCreated)?.Value;
                // A missing timestamp becomes the load time. A malformed one makes DateTime.Parse
                // throw, the catch below drops the version, and the method returns null.
                var createdDate = createdDateStr != null ? DateTime.Parse(createdDateStr) : DateTime.Now;
                var updatedDateStr = element.Attribute(XMLAttributeDateUpdated)?.Value;
                var updatedDate = updatedDateStr != null ? DateTime.Parse(updatedDateStr) : DateTime.Now;

                // Deserialize the filter value from previous version
                if (!int.TryParse(element.Attribute(XMLAttributeFilteringAmount)?.Value, out int filterValue))
                {
                    filterValue = 0;
                }

                var version = new PRIBEVIOVersion(parent, metricLogger, createdDate, updatedDate, guid, filterValue);
                var currentYearFileName = element.Attribute(XMLAttributeCurrentYear)?.Value;
                // Lookups use the lower-cased name, so the dictionary must be keyed in lower case.
                // A name that is not found leaves the document null instead of failing.
                if (!string.IsNullOrEmpty(currentYearFileName) && documents.ContainsKey(currentYearFileName.ToLower()))
                    version.CurrentYearDocument = documents[currentYearFileName.ToLower()];
                var priorYearFileName = element.Attribute(XMLAttributePriorYear)?.Value;
                if (!string.IsNullOrEmpty(priorYearFileName) && documents.ContainsKey(priorYearFileName.ToLower()))
                    version.PriorYearDocument = documents[priorYearFileName.ToLower()];

                // When there is no current-year document, the element's review items are not
                // deserialized at all.
                if (version.CurrentYearDocument != null)
                {
                    version.ReviewItemStorage.DeserializeFromXML(version.CurrentYearDocument, version.PriorYearDocument, version, element);
                }
                return version;
            }
            catch (Exception e)
            {
                // The whole element text goes into the log, so the failing version can be
                // identified.
                CoreGlobals.Logger.Error($"PRIBEVIOVersion.FromXML: Exception for xml {element?.ToString()}", e);
                return null;
            }
        }
    }
}
