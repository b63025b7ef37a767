using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxdeLia.SuralinkIntegration.Resources;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.FileDownload;
using IxdeLia.SuralinkIntegration.ViewModels;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using AppContext = IxdeLia.SuralinkIntegration.Services.AppContext;

namespace Program.Tests.Suralink
{
    /// <summary>
    /// The login view model and SuraLinkApi over SuraLinkHttpClient as DependencyManager joins them, against
    /// the stand-in endpoints. The list view models build WPF commands, so they cannot be made off Windows.
    /// </summary>
    public class SuralinkIntegrationTests : IClassFixture<SuraLinkServerFixture>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SuralinkIntegrationTests));
        private readonly SuraLinkServerFixture server;
        /// <summary>
        /// xUnit builds a new instance for each test, so Targets starts empty every time. The
        /// server fixture, by contrast, is shared by the whole class.
        /// </summary>
        private readonly RecordingNavigation navigation = new();

        public SuralinkIntegrationTests(SuraLinkServerFixture server)
        {
            this.server = server;
        }

        private (ISuraLinkApi Api, AppContext Context) Join(string apiKey = SuraLinkServerFixture.Token, string email = "bob@firm.com")
        {
            // A new provider on every call, so each test gets its own AppContext and no signed-in
            // user carries over.
            var services = new ServiceCollection().AddSuralinkServices(new TestHost(server.BaseAddress, apiKey, email)).BuildServiceProvider();
            return (services.GetRequiredService<ISuraLinkApi>(), services.GetRequiredService<AppContext>());
        }

        private LoginViewModel Login(string apiKey, string email, out AppContext context)
        {
            // This host and the one inside Join are separate objects that hold the same key and
            // e-mail.
            var host = new TestHost(server.BaseAddress, apiKey, email);
            var (api, appContext) = Join(apiKey, email);
            context = appContext;
            // The recorder is passed twice: once as the navigation service and once as the
            // SuraLink view model that gets closed.
            return new LoginViewModel(navigation, api, navigation, appContext, Log, host);
        }

        private static string[] VisibleButtons(LoginViewModel login) => login.Buttons.Where(b => b.IsVisible).Select(b => b.Content).ToArray();

        [Fact]
        public async Task Login_FindsTheFirmUserByEmail_AndOpensEngagements()
        {
            // Mixed case still resolves to user 2, so the e-mail match ignores case.
            var login = Login(SuraLinkServerFixture.Token, "Bob@Firm.com", out var context);

            await login.LoginUser();

            Assert.Equal(2, context.User.Id);
            Assert.Equal(new[] { nameof(EngagementsListViewModel) }, navigation.Targets);
            Assert.False(login.IsAlertMessageVisible);
        }

        [Theory]
        [InlineData("")]
        [InlineData("not-the-key")]
        public async Task Login_WithoutAValidApiKey_OffersOnlyCancel(string apiKey)
        {
            // An empty key and a wrong key both end in the same missing-key alert.
            var login = Login(apiKey, "bob@firm.com", out var context);

            await login.LoginUser();

            Assert.Equal(LocalizedResources.LoginMissingApiKey, login.AlertMessage);
            Assert.Equal(new[] { LocalizedResources.Cancel }, VisibleButtons(login));
            Assert.Null(context.User);
        }

        [Fact]
        public async Task Login_WithAnInvalidEmail_DisablesLogInAndFindsNoUser()
        {
            // Without a dot in the domain, the address counts as invalid. The user is never looked
            // up and nothing is navigated.
            var login = Login(SuraLinkServerFixture.Token, "bob@firm", out var context);

            await login.LoginUser();

            Assert.False(login.Buttons.Single(b => b.Content == LocalizedResources.LogIn).IsEnabled);
            Assert.Null(context.User);
            Assert.Equal(new[] { LocalizedResources.SignOut, LocalizedResources.Cancel }, VisibleButtons(login));
            Assert.Empty(navigation.Targets);
        }

        [Theory]
        [InlineData(1, "Gamma:Acme,Alpha:Globex,Beta:Acme")]
        [InlineData(2, "Gamma:Acme")]
        public async Task Engagements_AdminSeesAll_UserSeesThoseWithAccess(int userId, string expected)
        {
            var (api, _) = Join();

            // The IsUserValid result decides which engagements are returned.
            var engagements = await api.GetEngagements(await api.IsUserValid(userId));

            Assert.Equal(expected, string.Join(",", engagements.Select(e => $"{e.Name}:{e.ClientName}")));
        }

        [Fact]
        public async Task Documents_AreReadOverTwoPages()
        {
            var (api, _) = Join();

            var files = await api.GetEngagementFiles(10);

            // All 30 ids in order, with none lost or repeated across the page boundary.
            Assert.Equal(Enumerable.Range(1000, 30), files.Select(f => f.Id));
        }

        [Fact]
        public async Task Download_OfTwoFilesWhereOneFails_WritesTheOtherAndMarksTheFailure()
        {
            var (api, _) = Join();
            var requests = new[] { 1000, 1001 }.Select(id => new FileDownloadRequest { AuditId = 10, RequestId = 7, FileId = id, FileName = $"doc{id - 1000:00}", FileType = "pdf" });

            // 1001 has no content on the server, so that download fails while 1000 succeeds.
            var results = await api.GetFiles(requests.ToList());

            try
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(results[0].FilePath));
                Assert.Equal(("1000", "10"), (results[0].FileId, results[0].EngagementId));
                // The result name carries the type as an extension. A null FilePath marks the
                // failed file.
                Assert.Equal(("doc01.pdf", null), (results[1].FileName, results[1].FilePath));
            }
            finally
            {
                // Removes the downloaded file even when an assertion fails.
                File.Delete(results[0].FilePath);
            }
        }
    }
}
