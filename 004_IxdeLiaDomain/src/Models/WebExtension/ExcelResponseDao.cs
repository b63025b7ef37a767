/*
 * Reply message that pairs a message type with a map from string keys to WebSnipStatusType values.
 */
using System.Collections.Generic;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.WebExtension
{
    public class ExcelResponseDao
    {
        [JsonProperty(PropertyName = "messageType")]
        public WebExtensionMessageType MessageType { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public Dictionary<string, WebSnipStatusType> Payload { get; set; }

        public ExcelResponseDao(WebExtensionMessageType messageType, Dictionary<string, WebSnipStatusType> payload)
        {
            MessageType = messageType;
            Payload = payload;
        }
    }
}
