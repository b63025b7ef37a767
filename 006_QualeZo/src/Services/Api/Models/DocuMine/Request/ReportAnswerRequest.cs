/*
 * Carries the insight id, report reason and issue description for reporting an answer.
 */
namespace QualeZo.Services.Api.Models.DocuMine.Request
{
    public class ReportAnswerRequest
    {
        public string InsightId { get; set; }

        public string ReportReason { get; set; }

        public string IssueDescription { get; set; }
    }
}
