/*
 * Maps one legacy document group XML element to the current group model. Only a group with both a
 * non-default id and a name is kept; anything else returns null.
 */
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Domain.Models.Legacy.Documents;
using IxdeLia.Serialization.Xml.Attributes;
using System.Xml.Linq;

namespace IxdeLia.Serialization.Xml
{
    public static class DocumentGroupDeserializer
    {
        public static readonly string GroupXMLName = "documentgroups";

        public static DocumentGroupDao DeserializeDocumentGroup(XElement documentGroupElement)
        {
            LegacyDocumentGroupDao group = XmlSerializerWrapper.DeserializeObject<LegacyDocumentGroupDao>(documentGroupElement.ToString());

            // A group lacking either value comes back as null, so callers must filter out nulls.
            if (group is not null
                && group.Id != default
                && group.Name is not null)
            {
                return new DocumentGroupDao(group.Id, group.Name);
            }

            return null;
        }
    }
}
