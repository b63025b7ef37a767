/*
 * Serializes objects to indented UTF-8 XML text and back with XmlSerializer. Serialization clears
 * namespace prefixes and can drop the XML declaration. It then strips generated pN:type attributes
 * and xmlns:pN declarations with regular expressions, so those type hints do not appear in the
 * output. Deserialization builds a serializer for the requested type and casts the result.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace IxdeLia.Serialization.Xml
{
    /// <summary>
    /// A plain StringWriter reports UTF-16, which XmlWriter would write into the declaration; this
    /// one reports UTF-8 instead.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }

    public class XmlSerializerWrapper
    {
        public static string SerializeObject<T>(T objectToSerialize)
        {
            XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer adding its
            // default xsi and xsd declarations.
            xmlSerializerNamespaces.Add(string.Empty, string.Empty);

            return SerializeObject(objectToSerialize, xmlSerializerNamespaces, true);
        }

        public static string SerializeObject<T>(T objectToSerialize, XmlSerializerNamespaces xmlSerializerNamespaces, bool omitXmlDeclaration)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
            {
                OmitXmlDeclaration = omitXmlDeclaration,
                Encoding = Encoding.UTF8,
                Indent = true
            };

            // The runtime type is used, so a derived object passed as its base type is serialized
            // with its derived members.
            XmlSerializer xmlSerializer = new XmlSerializer(objectToSerialize.GetType());

            using (StringWriter stringWriter = new Utf8StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
                {
                    xmlSerializer.Serialize(xmlWriter, objectToSerialize, xmlSerializerNamespaces);
                    // Strips attributes like p1:type and declarations like xmlns:p1, each together
                    // with its leading whitespace and quoted value.
                    return RemoveAttributes(stringWriter.ToString(), @"\s+p\d*:type", @"\s+xmlns:p\d*");
                }
            }
        }

        public static T DeserializeObject<T>(string stringToDeserialize)
        {
            // A new XmlSerializer is built on every call. The root element must match what T
            // expects, or Deserialize throws InvalidOperationException.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            object output;
            using (TextReader textReader = new StringReader(stringToDeserialize))
            {
                output = xmlSerializer.Deserialize(textReader);
            }

            return (T)output;
        }

        private static string RemoveAttributes(string xml, params string[] attributePatterns)
        {
            foreach (string pattern in attributePatterns)
            {
                string regex = pattern + "=\"[^\"]*\""; // e.g. \sp\d*:type="[^"]*"
                string replacingString = string.Empty; // replace with nothing
                xml = Regex.Replace(xml, regex, replacingString);
            }

            return xml;
        }
    }
}
