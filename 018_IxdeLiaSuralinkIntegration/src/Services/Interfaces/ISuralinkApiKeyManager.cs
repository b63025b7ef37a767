using System.Threading.Tasks;

namespace IxdeLia.SuralinkIntegration.Services.Interfaces
{
    /// <summary>
    /// Supplied by the host: the access token sent to SuraLink as acs_tkn.
    /// </summary>
    public interface ISuralinkApiKeyManager
    {
        Task<string> GetApiKey();
    }
}
