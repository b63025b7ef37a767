using IxdeLia.SuralinkIntegration.Services.Interfaces;
using log4net;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// What the host supplies to Start: its logger, the API key, its signed-in user and, as a
    /// setting, the API's base address.
    /// </summary>
    public interface ISuralinkDependencyProvider
    {
        ILog Logger { get; }

        ISuralinkApiKeyManager ApiKeyManager { get; }

        ISuralinkUserManager UserManager { get; }

        /// <summary>
        /// Base address of the SuraLink API without the version; null keeps https://api.suralink.com.
        /// </summary>
        string ApiBaseAddress => null;
    }
}
