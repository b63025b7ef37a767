/*
 * Describes one chunk of a file as XML under the ixdeliafile root: the name goes out both as a
 * fileName attribute and a fileName element, with chunk numbers as attributes and the content in
 * byteString.
 */
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Documents
{
    [XmlRoot("ixdeliafile", Namespace = "http://ixdeliafiles")]
    public class DocumentDao
    {
        /// <summary>
        /// Sets Name and NameElement from the same argument so both copies start equal.
        /// </summary>
        public DocumentDao(string name, int chunk, int totalChunks, string byteString)
        {
            Name = name;
            NameElement = name;
            Chunk = chunk;
            TotalChunks = totalChunks;
            ByteString = byteString;
        }

        private DocumentDao()
        {
        }

        [XmlAttribute("fileName")]
        public string Name { get; set; }

        [XmlElement("fileName")]
        public string NameElement { get; set; }

        [XmlAttribute("chunk")]
        public int Chunk { get; set; }

        [XmlAttribute("totalChunks")]
        public int TotalChunks { get; set; }

        [XmlElement("byteString")]
        public string ByteString { get; set; }
    }
}
