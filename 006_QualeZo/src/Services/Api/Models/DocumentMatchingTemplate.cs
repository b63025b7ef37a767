namespace QualeZo.Services.Api.Models
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Template entry used in document matching; the server sends its identifier as "_id".
    /// </summary>
    public class DocumentMatchingTemplate
    {
        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        [JsonPropertyName("_id")]
        [Newtonsoft.Json.JsonProperty("_id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the InputHeaders
        /// </summary>
        public string[] InputHeaders { get; set; }

        /// <summary>
        /// Gets or sets the TemplateURL
        /// </summary>
        public string TemplateURL { get; set; }
    }
}
