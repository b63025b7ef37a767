using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace IxdeLia.SuralinkIntegration.Services.Interfaces
{
    /// <summary>
    /// Sends authenticated GET requests to the SuraLink API; endpoints are relative to the API version.
    /// </summary>
    public interface ISuraLinkHttpClient
    {
        Task<T> GetAsync<T>(string endpoint, Dictionary<string, string> query = null, [CallerMemberName] string callerMemberName = "")
            where T : class;

        Task<byte[]> GetFileAsync(string endpoint, Dictionary<string, string> query = null, [CallerMemberName] string callerMemberName = "");
    }
}
