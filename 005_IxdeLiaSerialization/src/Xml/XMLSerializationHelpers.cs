/*
 * Looks up child elements by local name, preferring the given namespace and falling back to the
 * same name with no namespace. Also strips guid attributes from a whole element tree.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace IxdeLia.Serialization.Xml
{
    public static class XmlSerializationHelpers
    {
        public static XElement GetElementByName(XElement element, string name, string ns = "http://ixdelia")
        {
            if (element is null)
            {
                return null;
            }

            // A namespaced match wins. Only when none exists is the unqualified name tried, and
            // null comes back if neither is found.
            return element.Element(XNamespace.Get(ns) + name) ?? element.Element(name);
        }

        public static System.Collections.Generic.IEnumerable<XElement> GetElementsByName(this XElement element, string name, string ns = "http://ixdelia")
        {
            if (element is null)
            {
                return null;
            }

            var withNamespace = element.Elements(XNamespace.Get(ns) + name);
            // Namespaced and unqualified children are never mixed, because any namespaced match
            // hides all unqualified ones.
            if (withNamespace is not null && withNamespace.Count() > 0)
            {
                return withNamespace;
            }

            return element.Elements(name);
        }

        /// <summary>
        /// Mutates the element in place, removing no-namespace guid attributes at every depth, and
        /// returns the same instance.
        /// </summary>
        public static XElement RemoveGuidFromElement(XElement element)
        {
            XName guid = "guid";
            element.Attributes().Where(a => a.Name.Equals(guid)).Remove();
            foreach (var subElement in element.Elements())
            {
                RemoveGuidFromElement(subElement);
            }

            return element;
        }
    }
}
