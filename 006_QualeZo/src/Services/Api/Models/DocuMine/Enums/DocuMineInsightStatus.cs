using System.Text.Json.Serialization;

namespace QualeZo.Services.Api.Models.DocuMine.Enums
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DocuMineInsightStatus
    {
        [JsonPropertyName("InProgress")]
        InProgress,
        /// <summary>
        /// The member name Ready is what gets serialized, not "InterimReady", because the converter
        /// ignores JsonPropertyName.
        /// </summary>
        [JsonPropertyName("InterimReady")]
        Ready,
        [JsonPropertyName("FeatureReady")]
        FeatureReady,
        [JsonPropertyName("PermissionDenied")]
        PermissionDenied,
        [JsonPropertyName("Failed")]
        Failed,
        [JsonPropertyName("Aborted")]
        Aborted
    }
}
