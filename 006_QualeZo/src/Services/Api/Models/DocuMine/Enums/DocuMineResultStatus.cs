using System.Text.Json.Serialization;

namespace QualeZo.Services.Api.Models.DocuMine.Enums
{
    /// <summary>
    /// Run states are serialized by name; JsonPropertyName on enum members is not used by
    /// JsonStringEnumConverter.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DocuMineResultStatus
    {
        [JsonPropertyName("InProgress")]
        InProgress,
        [JsonPropertyName("Aborted")]
        Aborted,
        [JsonPropertyName("FeatureCompleted")]
        FeatureCompleted,
        [JsonPropertyName("FeatureFailed")]
        FeatureFailed
    }
}
