/*
 * Writes a file as XML under the same ixdeliafile root as DocumentDao but without chunk
 * attributes; the fileName and byteString elements use an empty namespace, so they are unqualified
 * instead of inheriting the root's namespace.
 */
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Documents
{
    [XmlRoot("ixdeliafile", Namespace = "http://ixdeliafiles")]
    public class LegacyDocumentDao
    {
        public LegacyDocumentDao(string name, string byteString)
        {
            Name = name;
            NameElement = name;
            ByteString = byteString;
        }

        private LegacyDocumentDao()
        {
        }

        [XmlAttribute("fileName")]
        public string Name { get; set; }

        [XmlElement("fileName", Namespace = "")]
        public string NameElement { get; set; }

        [XmlElement("byteString", Namespace = "")]
        public string ByteString { get; set; }
    }
}
