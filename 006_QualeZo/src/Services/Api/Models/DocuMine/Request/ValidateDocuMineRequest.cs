/*
 * Pairs an insight id with a status string for validation.
 */
namespace QualeZo.Services.Api.Models.DocuMine.Request
{
    public class ValidateDocuMineRequest
    {
        public string InsightId { get; set; }
        public string Status { get; set; }
    }
}
