using QualeZo.Metrics;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    /// <summary>
    /// Sends a metrics request, taking a CancellationToken and returning a bool result.
    /// </summary>
    public interface IMetricApiService
    {
        Task<bool> SendMetricsJson(MetricsRequest metricsRequest, CancellationToken token);
    }
}
