/*
 * Builds the root object of the legacy XML format from current-format settings, document groups,
 * documents and snip lists. XmlSerializer reads it back through the parameterless constructor. The
 * main constructor copies the identity fields and wraps settings and groups in containers only
 * when those lists have items. It then maps each document, giving it the name of its group and the
 * comment and ranged snips whose DocumentId matches that document's Id. Snips whose DocumentId
 * matches no document are not carried over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Domain.Extensions;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Domain.Models.Legacy.Documents;
using IxdeLia.Domain.Models.Legacy.Settings;
using IxdeLia.Domain.Models.Legacy.Snips;
using IxdeLia.Domain.Models.Snips;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy
{
    /// <summary>
    /// The root namespace has the same text as SerializationConstants.XMLRootNamespace. The child
    /// elements below set Namespace to an empty string, so they are written unqualified.
    /// </summary>
    [XmlRoot(ElementName = "ixdelia", Namespace = "http://ixdelia")]
    public class LegacyIxdeLiaDao
    {
        public LegacyIxdeLiaDao(
            Guid workbookId, 
            bool ixdeLiaSheetDeleted, 
            Guid id, 
            int revision, 
            List<SettingDao> settings, 
            List<DocumentGroupDao> documentGroups, 
            List<DocumentMetadataDao> documents, 
            List<CommentSnipDao> commentSnips, 
            List<RangedSnipDao> rangeSnips)
        {
            WorkbookId = workbookId;
            IxdeLiaSheetDeleted = ixdeLiaSheetDeleted;
            Id = id;
            Revision = revision;
            // A null or empty list leaves the container null, and XmlSerializer then writes no
            // element for it. Each container gets a new Guid on every construction, so the same
            // data built twice gives different container ids.
            if (settings != null && settings.Count > 0)
            {
                Settings = new LegacySettingsDao(Guid.NewGuid(), settings.Select(setting => setting.MapToLegacySetting()).ToList());
            }

            if (documentGroups != null && documentGroups.Count > 0)
            {
                DocumentGroups = new LegacyDocumentGroupsDao(Guid.NewGuid(), documentGroups.Select(g => g.MapToLegacyDocumentGroup()).ToList());
            }

            if (documents != null && documents.Count > 0)
            {
                // The group name is the first group whose Id equals the document's
                // DocumentGroupId, or null when none matches or documentGroups is null. A null
                // snip list is passed as null, and a list with no matching snip is passed as
                // empty. Every document scans all groups and snips, so the work grows with
                // documents times snips.
                Documents = documents.Select(document => document.MapToLegacyDocumentMetadata(
                        documentGroups?.FirstOrDefault(documentGroup => documentGroup.Id == document.DocumentGroupId)?.Name,
                        commentSnips?.Where(commentSnip => commentSnip.DocumentId == document.Id).Select(commentSnip => commentSnip.MapToLegacySnip()).ToList(),
                        rangeSnips?.Where(rangeSnip => rangeSnip.DocumentId == document.Id).Select(rangeSnip => rangeSnip.MapToLegacySnip()).ToList())
                ).ToList();
            }
        }

        private LegacyIxdeLiaDao()
        {
            // used for serialization
        }

        [XmlAttribute("workbookId")]
        public Guid WorkbookId { get; set; }

        [XmlAttribute("ixdeLiaSheetDeleted")]
        public bool IxdeLiaSheetDeleted { get; set; }

        [XmlAttribute("guid")]
        public Guid Id { get; set; }

        [XmlAttribute("revision")]
        public int Revision { get; set; }

        [XmlElement(ElementName = "settings", Namespace = "")]
        public LegacySettingsDao Settings { get; set; }

        [XmlElement(ElementName = "documentgroups", Namespace = "")]
        public LegacyDocumentGroupsDao DocumentGroups { get; set; }

        /// <summary>
        /// Documents are written as repeated "file" elements directly under the root, with no
        /// wrapper element. A null list writes none.
        /// </summary>
        [XmlElement("file", Namespace = "")]
        public List<LegacyDocumentMetadataDao> Documents { get; set; }
    }
}
