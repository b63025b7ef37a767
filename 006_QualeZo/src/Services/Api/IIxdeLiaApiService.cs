using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    /// <summary>
    /// Combines the template and metric calls with license testing, health checks over GET and
    /// POST, posting a user's name and email with an auth token, and fetching learn items.
    /// </summary>
    public interface IIxdeLiaApiService: ITemplateApiService, IMetricApiService
    {
        Task<string> TestLicense(string content, CancellationToken token);
        Task<bool> TestPostHealth(string url, CancellationToken token);
        Task PostUserInformation(string name, string email, string authToken, CancellationToken cancellationToken);
        Task<string> GetLearnItems(string token, CancellationToken cancellationToken);
        Task<bool> TestGetHealth(string url, CancellationToken cancellationToken);
    }
}
