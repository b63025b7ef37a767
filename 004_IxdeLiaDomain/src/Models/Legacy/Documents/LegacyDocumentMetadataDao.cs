/*
 * Writes one document's metadata as a file XML element, with its fields as attributes and its
 * comment and ranged snips as child elements. LegacyDocumentMetadataMapster builds it through the
 * nine-argument constructor, sets Type to pdf and then assigns both snip lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using IxdeLia.Domain.Models.Legacy.Snips;

namespace IxdeLia.Domain.Models.Legacy.Documents
{
    [XmlType("file")]
    public class LegacyDocumentMetadataDao : IDao
    {
        public LegacyDocumentMetadataDao(Guid id, string name, string path, string relativePath, string groupName,
            string importedBy, DateTime importedAt,
            string password, bool compressed)
        {
            Id = id;
            Name = name;
            Path = path;
            RelativePath = relativePath;
            Group = groupName;
            ImportedBy = importedBy;
            ImportedAt = importedAt;
            Password = password;
            Compressed = compressed;
        }

        private LegacyDocumentMetadataDao()
        {
        }

        [XmlAttribute("guid")]
        public Guid Id { get; set; }

        /// <summary>
        /// DefaultValue("") means the serializer leaves out the group attribute when Group is
        /// empty.
        /// </summary>
        [XmlAttribute("group")]
        [DefaultValue("")]
        public string Group { get; set; }

        /// <summary>
        /// True only when Group has non-whitespace text; XmlIgnore keeps this flag itself out of
        /// the XML.
        /// </summary>
        [XmlIgnore]
        public bool ShouldSerializeGroup => !string.IsNullOrWhiteSpace(Group);

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("relativePath")]
        [DefaultValue("")]
        public string RelativePath { get; set; }

        [XmlIgnore]
        public bool ShouldSerializeRelativePath => !string.IsNullOrWhiteSpace(RelativePath);

        [XmlAttribute("importedBy")]
        public string ImportedBy { get; set; }

        [XmlAttribute("importedAt")]
        public DateTime ImportedAt { get; set; }

        [XmlAttribute("password")]
        [DefaultValue("")]
        public string Password { get; set; }

        [XmlIgnore]
        public bool ShouldSerializePassword => !string.IsNullOrWhiteSpace(Password);

        [XmlAttribute("compressed")]
        public bool Compressed { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlIgnore]
        public List<LegacyCommentSnipDao> CommentSnips { get; set; }

        /// <summary>
        /// Read-only mirror of CommentSnips: the XML sees each comment as a repeated comment
        /// element, and the getter returns the same list, not a copy.
        /// </summary>
        [XmlElement("comment")]
        public List<LegacyCommentSnipDao> CommentSnipsFieldForSerialization => CommentSnips;

        [XmlIgnore]
        public List<LegacyRangedSnipDao> RangeSnips { get; set; }

        /// <summary>
        /// Same pattern as the comment list; each ranged snip is written as a snip element.
        /// </summary>
        [XmlElement("snip")]
        public List<LegacyRangedSnipDao> RangeSnipsFieldForSerialization => RangeSnips;
    }
}
