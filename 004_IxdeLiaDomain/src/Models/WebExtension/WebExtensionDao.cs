/*
 * Message exchanged with the web extension: a message type, an automatic-sync flag, a list of
 * exported web snips and an array of pending web snip strings. Json.NET throws during
 * deserialization when "messageType" is missing, because of JsonRequired.
 */
using System.Collections.Generic;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.WebExtension
{
    public class WebExtensionDao
    {
        [JsonProperty(PropertyName = "messageType")]
        [JsonRequired]
        public WebExtensionMessageType MessageType { get; set; }
        /// <summary>
        /// Read and written under the JSON name "syncMode".
        /// </summary>
        [JsonProperty(PropertyName = "syncMode")]
        public bool SyncSnipsAutomatically { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public List<WebSnipExportDao> Payload { get; set; }

        [JsonProperty(PropertyName = "pendingWebSnips")]
        public string[] PendingWebSnips { get; set; }

        public WebExtensionDao(WebExtensionMessageType messageType, bool syncSnipsAutomatically, List<WebSnipExportDao> payload, string[] pendingWebSnips)
        {
            MessageType = messageType;
            SyncSnipsAutomatically = syncSnipsAutomatically;
            Payload = payload;
            PendingWebSnips = pendingWebSnips;
        }


    }
}
