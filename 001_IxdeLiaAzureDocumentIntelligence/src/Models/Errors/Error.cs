using System.Collections.Generic;

namespace IxdeLia.AzureDocumentIntelligence.Models.Errors
{
    /// <summary>
    /// No JsonProperty attributes, so these bind through Newtonsoft's case-insensitive name
    /// matching.
    /// </summary>
    public class Error
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public Innererror Innererror { get; set; }

        public List<Innererror> Details { get; set; }
    }

    public class Innererror
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }
}
