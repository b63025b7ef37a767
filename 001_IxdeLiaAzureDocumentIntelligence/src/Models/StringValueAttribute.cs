using System;

namespace IxdeLia.AzureDocumentIntelligence.Models
{
    /// <summary>
    /// Holds the service model id for an enum member; read by GetStringValue through reflection.
    /// </summary>
    internal class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            this.Value = value;
        }

        public string Value { get; }
    }
}
