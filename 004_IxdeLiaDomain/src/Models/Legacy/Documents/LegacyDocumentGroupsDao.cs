/*
 * Wraps a list of document groups under a documentgroups element that carries its own guid
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Documents
{
    [XmlType("documentgroups")]
    public class LegacyDocumentGroupsDao : IDao
    {
        private LegacyDocumentGroupsDao()
        {
        }

        public LegacyDocumentGroupsDao(Guid id, List<LegacyDocumentGroupDao> documentGroups)
        {
            Id = id;
            DocumentGroups = documentGroups;
        }

        [XmlAttribute("guid")]
        public Guid Id { get; set; }

        /// <summary>
        /// XmlElement on the list writes each group as a documentgroup element directly inside,
        /// with no extra wrapper element.
        /// </summary>
        [XmlElement("documentgroup")]
        public List<LegacyDocumentGroupDao> DocumentGroups { get; set; }
    }
}
