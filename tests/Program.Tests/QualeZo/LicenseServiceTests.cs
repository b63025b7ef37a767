using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Program.Tests.Servers;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.IsolatedStorage;
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    /// <summary>
    /// The company licence service as the program derives it (licence file beside the program),
    /// asking the stand-in admin API, which refuses every licence request.
    /// </summary>
    public class LicenseServiceTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public LicenseServiceTests(StandInServer server)
        {
            this.server = server;
        }

        private sealed class FileLicenseService : LicenseService
        {
            private readonly string path;

            public FileLicenseService(string path, IApiService api, IIsolatedStorage storage) : base("1.0", api, storage, new FileService())
            {
                this.path = path;
            }

            protected override string GetLicensePath() => path;
        }


        [Fact]
        public async Task RefreshLicenseAsync_WithoutLicenceFileAndWithAnUnreadableKeptToken_LeavesNoLicence()
        {
            var storage = new MemoryStorage();
            // The kept value is not a readable token, so it must not become the licence.
            storage.SetValue(LicenseService.CompanyLicenseCacheKey, "kept.token.value");
            // A new GUID under the temp folder gives a path where no licence file exists.
            var service = new FileLicenseService(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), new ApiService(server.BaseUrl), storage);
            var validation = new LicenseValidationService(service);

            await service.RefreshLicenseAsync();

            Assert.True(service.OrgTokenIsMissing);
            Assert.Null(service.Token);
            // With no file and no usable token, the feature is neither read-only nor enabled.
            Assert.False(validation.IsReadOnlyOrEnabled(Feature.FinancialStatementSuite));
        }
    }
}
