using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxdeLia.SuralinkIntegration.Resources;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.Engagement;
using IxdeLia.SuralinkIntegration.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using AppContext = IxdeLia.SuralinkIntegration.Services.AppContext;

namespace Program.Tests.Suralink
{
    /// <summary>
    /// The view models over SuraLinkApi and SuraLinkHttpClient as DependencyManager joins them, against
    /// the stand-in endpoints.
    /// </summary>
    public class SuralinkIntegrationTests : IClassFixture<SuraLinkServerFixture>
    {
        private readonly SuraLinkServerFixture server;
        private readonly RecordingNavigation navigation = new();

        public SuralinkIntegrationTests(SuraLinkServerFixture server)
        {
            this.server = server;
        }

        private (ISuraLinkApi Api, AppContext Context) Join(string apiKey = SuraLinkServerFixture.Token, string email = "bob@firm.com")
        {
            var services = new ServiceCollection().AddSuralinkServices(new TestHost(server.BaseAddress, apiKey, email)).BuildServiceProvider();
            return (services.GetRequiredService<ISuraLinkApi>(), services.GetRequiredService<AppContext>());
        }

        private LoginViewModel Login(string apiKey, string email, out AppContext context)
        {
            var host = new TestHost(server.BaseAddress, apiKey, email);
            var (api, appContext) = Join(apiKey, email);
            context = appContext;
            return new LoginViewModel(navigation, api, navigation, appContext, host.Logger, host);
        }

        private static string[] VisibleButtons(LoginViewModel login) => login.Buttons.Where(b => b.IsVisible).Select(b => b.Content).ToArray();

        [Fact]
        public async Task Login_FindsTheFirmUserByEmail_AndOpensEngagements()
        {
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
            var login = Login(apiKey, "bob@firm.com", out var context);

            await login.LoginUser();

            Assert.Equal(LocalizedResources.LoginMissingApiKey, login.AlertMessage);
            Assert.Equal(new[] { LocalizedResources.Cancel }, VisibleButtons(login));
            Assert.Null(context.User);
        }

        [Fact]
        public async Task Login_WithAnInvalidEmail_DisablesLogInAndFindsNoUser()
        {
            var login = Login(SuraLinkServerFixture.Token, "bob@firm", out var context);

            await login.LoginUser();

            Assert.False(login.Buttons.Single(b => b.Content == LocalizedResources.LogIn).IsEnabled);
            Assert.Null(context.User);
            Assert.Equal(new[] { LocalizedResources.SignOut, LocalizedResources.Cancel }, VisibleButtons(login));
            Assert.Empty(navigation.Targets);
        }

        [Theory]
        [InlineData(1, "Alpha:Globex,Beta:Acme,Gamma:Acme")]
        [InlineData(2, "Gamma:Acme")]
        public async Task Engagements_AdminSeesAll_UserSeesThoseWithAccess(int userId, string expected)
        {
            var (api, context) = Join();
            context.User = await api.IsUserValid(userId);
            var engagements = new EngagementsListViewModel(navigation, api, navigation, context, context.User == null ? null : new TestHost(null, null, null).Logger);

            await engagements.Display();

            Assert.Equal(expected, string.Join(",", engagements.Engagements.Select(e => $"{e.Name}:{e.ClientName}")));
        }

        [Fact]
        public async Task Documents_AreReadOverTwoPages()
        {
            var (api, context) = Join();
            context.SelectedEngagement = new Engagement { Id = 10, Name = "Gamma" };
            var documents = new DocumentsListViewModel(navigation, api, context, new TestHost(null, null, null).Logger);

            await documents.Display();

            Assert.Equal(30, documents.Documents.Count);
            Assert.Equal("doc00", documents.Documents[0].Name);
            Assert.Equal("doc29", documents.Documents[29].Name);
            Assert.False(documents.ErrorDataContext.IsErrorMessageVisible);
        }

        [Fact]
        public async Task Import_OfTwoFilesWhereOneFails_KeepsTheOtherAndOffersRetryOrSkip()
        {
            var (api, context) = Join();
            context.SelectedEngagement = new Engagement { Id = 10, Name = "Gamma" };
            var documents = new DocumentsListViewModel(navigation, api, context, new TestHost(null, null, null).Logger);
            await documents.Display();
            documents.Documents.Where(d => d.Id is 1000 or 1001).ToList().ForEach(d => d.IsSelected = true);

            await documents.ImportCommand.ExecuteAsync(null);

            var downloaded = Assert.Single(context.ResultEventArgs.DownloadedFiles);
            try
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(downloaded.FilePath));
                Assert.Equal(new[] { "doc01.pdf" }, context.ResultEventArgs.FailedFileDownloads);
                Assert.True(documents.ErrorDataContext.IsErrorMessageVisible && documents.ErrorDataContext.CanSkip);
                Assert.False(navigation.Closed);
            }
            finally
            {
                File.Delete(downloaded.FilePath);
            }
        }
    }
}
