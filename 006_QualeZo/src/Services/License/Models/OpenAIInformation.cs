namespace QualeZo.Services.License.Models
{
    /// <summary>
    /// Azure OpenAI endpoint, key and deployment names taken from the licence claims.
    /// </summary>
    public class OpenAIInformation
    {
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }
        public string ModelDeploymentName { get; set; }
        public string EmbeddingsModelDeploymentName { get; set; }
    }
}
