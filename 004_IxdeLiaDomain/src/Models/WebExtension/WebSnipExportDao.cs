/*
 * One web export: name, timestamp, description, url, base64 text and the snips placed on it. Id is
 * not a constructor parameter and stays null unless it is set afterward.
 */
using System.Collections.Generic;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.WebExtension
{
    public class WebSnipExportDao
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string URL { get; set; }

        /// <summary>
        /// The constructor stores this text as given and does not decode it.
        /// </summary>
        [JsonProperty(PropertyName = "base64")]
        public string Base64 { get; set; }

        /// <summary>
        /// The constructor stores the list reference as given, and null is allowed.
        /// </summary>
        [JsonProperty(PropertyName = "snips")]
        public List<WebSnipInfoDao> Snips { get; set; }

        public WebSnipExportDao(
            string name,
            long timestamp,
            string description,
            string url,
            string base64,
            List<WebSnipInfoDao> snips)
        {
            Name = name;
            Timestamp = timestamp;
            Description = description;
            URL = url;
            Base64 = base64;
            Snips = snips;
        }
    }
}
