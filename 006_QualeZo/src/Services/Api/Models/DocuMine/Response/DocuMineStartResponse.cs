/*
 * Holds the run id that a start call returns.
 */
namespace QualeZo.Services.Api.Models.DocuMine.Response
{
    public class DocuMineStartResponse
    {
        public string FeatureRunId { get; set; }
    }
}
