using System.Text.Json.Serialization;

namespace QualeZo.Services.Api.Models.DocuMine.Enums
{
    /// <summary>
    /// Run states are serialized by the names given with JsonStringEnumMemberName.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DocuMineResultStatus
    {
        [JsonStringEnumMemberName("InProgress")]
        InProgress,
        [JsonStringEnumMemberName("Aborted")]
        Aborted,
        [JsonStringEnumMemberName("FeatureCompleted")]
        FeatureCompleted,
        [JsonStringEnumMemberName("FeatureFailed")]
        FeatureFailed
    }
}
