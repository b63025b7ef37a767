/*
 * Holds one question-and-answer insight read from JSON, with Status parsed from its string name.
 * References starts as an empty list, so a payload with no references field still yields a usable
 * list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using QualeZo.Services.Api.Models.DocuMine.Enums;

namespace QualeZo.Services.Api.Models.DocuMine
{
    public class AiInsight
    {
        public string Id { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public string FileName { get; set; }
        public string UserApprovalStatus { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public DocuMineInsightStatus Status { get; set; }
        public List<AiInsightReference> References { get; set; } = new List<AiInsightReference>();
    }
}
