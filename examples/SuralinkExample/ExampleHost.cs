using System.Threading.Tasks;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.Services.Interfaces;
using log4net;

namespace IxdeLia.SuralinkIntegration.Example
{
    /// <summary>
    /// The host's part in its plainest form: the base address, the access token and the signed-in
    /// user's e-mail come from the settings; signing out forgets the e-mail.
    /// </summary>
    public class ExampleHost : ISuralinkDependencyProvider, ISuralinkApiKeyManager, ISuralinkUserManager
    {
        private readonly string apiKey;
        private string email;

        public ExampleHost(string apiBaseAddress, string apiKey, string email)
        {
            ApiBaseAddress = apiBaseAddress;
            this.apiKey = apiKey;
            this.email = email;
        }

        public ILog Logger { get; } = LogManager.GetLogger(typeof(ExampleHost));

        public ISuralinkApiKeyManager ApiKeyManager => this;

        public ISuralinkUserManager UserManager => this;

        public string ApiBaseAddress { get; }

        public Task<string> GetApiKey() => Task.FromResult(apiKey);

        public string GetEmail() => email;

        public Task SignOut()
        {
            email = null;
            return Task.CompletedTask;
        }
    }
}
