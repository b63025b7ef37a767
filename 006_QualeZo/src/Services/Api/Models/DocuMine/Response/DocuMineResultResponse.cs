/*
 * Result of a run: a status read by its string name, a float progress value and a list of
 * insights. The constructor sets Insights to an empty list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using QualeZo.Services.Api.Models.DocuMine.Enums;

namespace QualeZo.Services.Api.Models.DocuMine.Response
{
    public class DocuMineResultResponse
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public DocuMineResultStatus Status { get; set; }
        public float Progress { get; set; }
        public List<AiInsight> Insights { get; set; }

        public DocuMineResultResponse()
        {
            Insights = new List<AiInsight>();
        }
    }
}
