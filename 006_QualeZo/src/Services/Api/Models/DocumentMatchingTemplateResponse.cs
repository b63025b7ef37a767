using System.Collections.Generic;
using Newtonsoft.Json;

namespace QualeZo.Services.Api.Models
{
    /// <summary>
    /// Deserialized with Newtonsoft.Json, where the "token" field fills SASToken.
    /// </summary>
    public class DocumentMatchingTemplateResponse
    {
        /// <summary>
        /// Gets or sets the SASToken
        /// </summary>
        [JsonProperty("token")]
        public string SASToken { get; set; }

        /// <summary>
        /// Gets or sets the FeaturedTemplates
        /// </summary>
        public IEnumerable<DocumentMatchingTemplate> FeaturedTemplates { get; set; }

        /// <summary>
        /// Gets or sets the CompanyTemplates
        /// </summary>
        public IEnumerable<DocumentMatchingTemplate> CompanyTemplates { get; set; }
    }
}
