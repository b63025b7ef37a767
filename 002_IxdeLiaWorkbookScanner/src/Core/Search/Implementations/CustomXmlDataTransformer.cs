using System.Collections.Generic;
using System.Xml.Linq;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Serialization.Xml;

namespace IxdeLia.WorkbookScanner.Core.Search.Implementations
{
    public static class CustomXmlDataTransformer
    {
        public static List<DocumentMetadataDao> Transform(XElement customXml)
        {
            var documentsMetadata = new List<DocumentMetadataDao>();
            var documents = customXml.GetElementsByName("file", "http://ixdelia");
            foreach (var document in documents)
            {
                // Each document is deserialized against an empty group list; no matching elements
                // gives an empty result.
                var documentsMetadataResult = document.DeserializeDocument(new List<DocumentGroupDao>());
                documentsMetadata.Add(documentsMetadataResult);
            }

            return documentsMetadata;
        }
    }
}
