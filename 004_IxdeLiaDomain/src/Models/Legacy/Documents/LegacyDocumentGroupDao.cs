/*
 * Writes a document group as a documentgroup XML element with guid and name attributes;
 * LegacyDocumentGroupDaoMapster fills it from DocumentGroupDao through the two-argument
 * constructor.
 */
using System;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Documents
{
    [XmlType("documentgroup")]
    public class LegacyDocumentGroupDao : IDao
    {
        public LegacyDocumentGroupDao(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        private LegacyDocumentGroupDao()
        {
        }

        [XmlAttribute("guid")]
        public Guid Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
