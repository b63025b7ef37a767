/*
 * Type and rectangle of one snip inside a web export. Unlike BaseSnipDao it has no id, page or
 * document.
 */
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.WebExtension
{
    public class WebSnipInfoDao
    {
        [JsonProperty(PropertyName = "type")]
        public SnipType Type { get; set; }

        [JsonProperty(PropertyName = "x1")]
        public float X1 { get; set; }

        [JsonProperty(PropertyName = "x2")]
        public float X2 { get; set; }

        [JsonProperty(PropertyName = "y1")]
        public float Y1 { get; set; }

        [JsonProperty(PropertyName = "y2")]
        public float Y2 { get; set; }

        /// <summary>
        /// Stores the corners as given, with no ordering or range check.
        /// </summary>
        public WebSnipInfoDao(SnipType type, float x1, float x2, float y1, float y2)
        {
            Type = type;
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
        }
    }
}
