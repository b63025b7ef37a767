/*
 * Lists the states an insight can report, serialized as strings. Each JsonStringEnumMemberName
 * attribute fixes the JSON name apart from the member name, so renaming a member keeps the wire
 * format. Ready is the only member whose two names differ.
 */
using System.Text.Json.Serialization;

namespace QualeZo.Services.Api.Models.DocuMine.Enums
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DocuMineInsightStatus
    {
        [JsonStringEnumMemberName("InProgress")]
        InProgress,
        /// <summary>
        /// Serialized as "InterimReady" (JsonStringEnumMemberName is read by the converter).
        /// </summary>
        [JsonStringEnumMemberName("InterimReady")]
        Ready,
        [JsonStringEnumMemberName("FeatureReady")]
        FeatureReady,
        [JsonStringEnumMemberName("PermissionDenied")]
        PermissionDenied,
        [JsonStringEnumMemberName("Failed")]
        Failed,
        [JsonStringEnumMemberName("Aborted")]
        Aborted
    }
}
