/*
 * Runs the program's opening jobs: the UMS and classic licence checks and sign-in against the
 * StandInServer fixture, which grants no licence and signs nobody in, then project and version
 * work over a StartChain. The helpers replay the steps of the WPF-bound services in order.
 * NewProjectAsync creates the version service, selects the project and writes its metadata;
 * NewVersionAsync imports, checks for OCR, indexes and builds the version; ReopenAsync loads the
 * stored versions in a new service. Version saves run unawaited, so reopening and deleting are
 * followed by StartChain.VersionsSavedAsync before files are read or the root is removed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.Settings;
using ObreLix.Services;
using ObreLix.UMS.ApiClient;
using ObreLix.UMS.ApiClient.Models;
using ObreLix.UMS.ApiClient.UserInformationClient;
using ObreLix.UMS.License;
using ObreLix.UMS.Storage;
using ObreLix.UMS.User;
using PdfSharp.Pdf;
using Program.Tests.QualeZoTests;
using Program.Tests.Servers;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using Xunit;
using PdfException = BitMiracle.Docotic.Pdf.PdfException;

namespace Program.Tests.ObreLixStart
{
    /// <summary>
    /// ObreLix jobs 1-4 from the start of the program: the licence check behind which everything
    /// begins, sign-in, a project made from a PDF and its second version. The project list's view
    /// models and ProjectService need WPF; the 016 services below them are tested in DataStorage.
    /// </summary>
    public class StartJobsTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public StartJobsTests(StandInServer server)
        {
            this.server = server;
        }

        /// <summary>The UMS graph of AppHostProvider, pointed at the stand-in sign-in server.</summary>
        private (UmsLicenseService Ums, UmsLicenseCheckService Check, AuthStorage Auth, UserInformationService Users) UmsGraph()
        {
            // Both APIs point at the one server: the admin API at its root, and UMS sign-in under
            // /identity/oauth2.
            var api = new ApiSettings { AdminApiUrl = server.BaseUrl, UmsApiUrl = server.BaseUrl + "/identity/oauth2" };
            // One AuthStorage is shared by the auth client, the licence service and the user
            // service, so the code set on it in the sign-in test is the one SignInUser reads.
            var auth = new AuthStorage(new MemoryStorage(), new TokenValidator(NoLogger.Instance));
            var ums = new UmsLicenseService(new AuthClient(auth, new IxdeLiaHttpClientFactory(), api, NoLogger.Instance), auth, new LicenseFileProvider(new FileService(), NoLogger.Instance), NoLogger.Instance);
            var users = new UserInformationService(auth, new UserInfoClient(auth, new IxdeLiaHttpClientFactory(), api, NoLogger.Instance), NoLogger.Instance);
            // The check service sees the licence service both directly and through a
            // LicenseValidationService over the same instance.
            return (ums, new UmsLicenseCheckService(ums, new LicenseValidationService(ums)), auth, users);
        }

        /// <summary>ProjectService.CreateProject and InitProject for the default root.</summary>
        private static async Task<(string Id, IVersionService Versions)> NewProjectAsync(StartChain chain, string name)
        {
            string id = Guid.NewGuid().ToString();
            // Created before the project metadata exists; ReviewChain.InitProjectAsync makes the
            // same three calls with this one last.
            IVersionService versions = chain.Versions.CreateVersionService(id);
            chain.Documents.SelectProject(id);
            await chain.Root.Storage.CreateProjectAsync(new ProjectMetadata { Id = id, Name = name, Created = DateTime.Now, Updated = DateTime.Now }, new DocumentsMetadataCollection { ProjectId = id });
            return (id, versions);
        }

        /// <summary>VersionBuilderService.CreateVersion without OCR: import, OCR check, indexing, suggestions.</summary>
        private static async Task<PRIBEVIOVersion> NewVersionAsync(StartChain chain, IVersionService versions, string pdf)
        {
            IPribevioDocument document = await chain.Processing.GetOrCreateDocument(new VersionDocument { Path = pdf }, false, CancellationToken.None);
            // The null second entry leaves the other document slot empty. A PDF with a text layer
            // must report no need for OCR, since this helper follows the path without OCR.
            Assert.False(await chain.Processing.AnyDocumentRequiresOCR(new[] { document, null }, CancellationToken.None));
            await chain.Processing.ProcessDocuments(new[] { document, null }, false, CancellationToken.None);
            return await versions.TryCreateVersionAsync(document, CancellationToken.None, false, null);
        }

        /// <summary>ProjectService.LoadProjectAsync: a new version service over the stored versions.</summary>
        private static async Task<IVersionService> ReopenAsync(StartChain chain, string id, int versionCount)
        {
            IVersionService reopened = chain.Versions.CreateVersionService(id);
            // Waits for the saved metadata first, because its version file names are what
            // AddExistingVersions loads.
            await reopened.AddExistingVersions((await chain.VersionsSavedAsync(id, versionCount)).VersionFileNames);
            // Waits again so that any save started while loading has finished before the test
            // reads or deletes files.
            await chain.VersionsSavedAsync(id, versionCount);
            return reopened;
        }

        /// <summary>
        /// Cash and total are written as text into FinancialStatementTests' balance sheet. With the
        /// defaults the total is 600.00, and the total less cash is 500.00.
        /// </summary>
        private static string BalanceSheetPdf(string name, string cash = "100.00", string total = "600.00") =>
            QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(FinancialStatementTests.BalanceSheet(cash, total)), name);

        [Fact]
        public async Task Start_LicenceRefusedByTheStandIn_SignInIsRequiredAndNoLicensedFeatureIsOn()
        {
            var (ums, check, _, _) = UmsGraph();
            // The server refuses the licence, so the check ends with sign-in required and every
            // licensed feature off.
            await check.ValidateLicense(server.BaseUrl);

            Assert.True(check.SignInRequired);
            // App.SetFileStorageSettings then keeps the default root, and the login page is shown.
            Assert.False(check.LicenseValid || check.AutomationEnabled || check.MetricsEnabled || check.ConfigureFileLocationEnabled);
            Assert.False(ums.CanSkipLogin);

            // Classic graph: with no licence file there is no company token to ask the admin API for, so
            // LicenseCheckService finds no 1.0 licence with PRIBEVIO and the start page disables its buttons.
            var classic = new PribevioLicenseService("1.0", new ApiService(server.BaseUrl), new MemoryStorage(), new FileService());
            await classic.RefreshLicenseAsync();
            Assert.False(classic.IsLicenseVersionValid("1.0"));
            Assert.False(new LicenseValidationService(classic).IsEnabled(Feature.FinancialStatementSuite));
        }

        [Fact]
        public async Task SignIn_TheStandInSignsNobodyIn_NoUserDetailsAndSignOutLeavesSignInRequired()
        {
            var (ums, check, auth, users) = UmsGraph();
            await check.ValidateLicense(server.BaseUrl);

            // LoginWebViewViewModel stores the code from the redirect, then LoginPageViewModel signs in.
            auth.SetOneTimeCode("code-from-redirect");
            // SignInUser consumes the stored code even when the server answers Unauthorized, so no
            // code is left for a second attempt.
            Assert.Equal(ErrorType.Unauthorized, await ums.SignInUser());
            Assert.False(auth.HasOneTimeAuthCode());
            Assert.False(await users.UserInformationProvidedAsync());
            // Updating details with nobody signed in is expected to complete without throwing;
            // nothing is asserted about its effect.
            await users.UpdateUserInformationAsync("Jane Doe");

            // Signing out from this state leaves the check where it started: sign-in required and
            // no valid licence.
            await ums.SignOut();
            Assert.True(check.SignInRequired);
            Assert.False(check.LicenseValid);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task NewProject_FromABalanceSheet_FindsSuggestionsSavesAndReopens(bool newIndexBuilder)
        {
            // Each case builds its own chain: once with the classic index and context graph
            // builders, and once with the new pair.
            using var chain = new StartChain(newIndexBuilder);
            var (id, versions) = await NewProjectAsync(chain, "Audit 2023");

            PRIBEVIOVersion version = await NewVersionAsync(chain, versions, BalanceSheetPdf("Statements 2023.pdf"));

            Assert.True(version.CurrentYearDocument.IsIndexed);
            // 600 is the default total; 500 equals that total less the 100 of cash.
            Assert.Contains(version.MathematicalAccuracyReviewItemSuggestions, s => s.Amount == 600m);
            Assert.Contains(version.MathematicalAccuracyReviewItemSuggestions, s => s.Amount == 500m);

            IVersionService reopened = await ReopenAsync(chain, id, 1);
            PRIBEVIOVersion loaded = Assert.Single(reopened.GetAllVersions());
            // Reopening must restore the same number of suggestions, and the context graph, from
            // the stored version alone.
            Assert.Equal(version.MathematicalAccuracyReviewItemSuggestions.Count, loaded.MathematicalAccuracyReviewItemSuggestions.Count);
            Assert.NotNull(loaded.CurrentYearDocument.ContextGraph);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Indexing_CancelledWhileThePagesAreRead_LeavesTheDocumentNoLongerIndexing(bool newIndexBuilder)
        {
            using var chain = new StartChain(newIndexBuilder);
            var document = new PRIBEVIODocument { FilePath = BalanceSheetPdf("Cancelled.pdf"), FileName = "Cancelled.pdf" };

            // The token is already cancelled before indexing starts, so IndexDocument must return
            // null and still clear the document's IsIndexing flag.
            Assert.Null(chain.IndexBuilder.IndexDocument(document, CultureInfo.CurrentCulture, CultureInfo.CurrentCulture, new CancellationToken(true)));
            Assert.False(document.IsIndexing);
        }

        [Fact]
        public async Task NewVersion_CarriesTheAcceptedTickmarkOver_AndVersionsSwitchAndDelete()
        {
            using var chain = new StartChain();
            var (id, versions) = await NewProjectAsync(chain, "Audit 2023");
            PRIBEVIOVersion first = await NewVersionAsync(chain, versions, BalanceSheetPdf("Draft.pdf"));
            // Accepting a suggestion on the review page, which opens the version (StatementPageService.ApplySuggestion): autosave is due.
            versions.SwitchVersion(first);
            ReviewItemSuggestion total = first.MathematicalAccuracyReviewItemSuggestions.First(s => s.Amount == 500m);
            // The item copies the suggestion's status and text; this accepted total is what the
            // next version must carry over.
            first.AddReviewItem(new ReviewItem(total, first.CurrentYearDocument, first.CurrentYearDocument, null) { Status = total.Status, Text = total.Text });
            Assert.True(versions.ActiveVersionNeedsSaving);
            // Versions are stored under the second they were made, and the next one saves this one again.
            await chain.VersionsSavedAsync(id, 1);
            // 1100 ms is more than one second, so the second version is made in a later second
            // than the first.
            await Task.Delay(1100);

            // Cash and total both rise by 10 (110.00 and 610.00), so the total less cash stays at
            // 500, as in the first version.
            PRIBEVIOVersion second = await NewVersionAsync(chain, versions, BalanceSheetPdf("Final.pdf", "110.00", "610.00"));

            // Both versions are listed, in the order they were created.
            Assert.Equal(new[] { first, second }, versions.GetAllVersions());
            Assert.Equal(500m, Assert.Single(second.MathematicalAccuracyReviewItems).Amount);
            versions.SwitchVersion(second);
            Assert.Same(second, versions.GetActiveVersion());

            // A fresh service must load both stored versions and find the carried-over item in the
            // latest.
            IVersionService reopened = await ReopenAsync(chain, id, 2);
            Assert.Equal(500m, Assert.Single(reopened.GetLatestVersion().MathematicalAccuracyReviewItems).Amount);
            reopened.RemoveVersion(reopened.GetLatestVersion());
            // Removing the latest version must leave one version file on disk; the wait times out
            // otherwise.
            await chain.VersionsSavedAsync(id, 1);
        }

        [Fact]
        public async Task NewProject_APdfWithoutText_NeedsOcrBeforeIndexing()
        {
            using var chain = new StartChain();
            await NewProjectAsync(chain, "Scan");
            // A PdfSharp document with one empty page has no text, so the processing service must
            // flag it for OCR.
            var scan = new PdfDocument();
            scan.AddPage();
            string path = Path.Combine(chain.Root.Root, "scan.pdf");
            scan.Save(path);

            // VersionBuilderService asks for OCR (or says it is not licensed) when this answers true.
            IPribevioDocument document = await chain.Processing.GetOrCreateDocument(new VersionDocument { Path = path }, false, CancellationToken.None);
            Assert.True(await chain.Processing.AnyDocumentRequiresOCR(new[] { document, null }, CancellationToken.None));
            Assert.True(document.RequireOCR);
        }

        [Fact]
        public async Task NewProject_RejectsAnInvalidPdfAWrongPasswordAndALocationThatCannotBeWritten()
        {
            using var chain = new StartChain();
            var (_, versions) = await NewProjectAsync(chain, "Errors");

            // Plain ASCII bytes under a .pdf name, which the PDF library cannot open.
            string invalid = QualeZoTestData.WriteTemp(System.Text.Encoding.ASCII.GetBytes("not a pdf"), "broken.pdf");
            // Import copies the file through Docotic first; VersionBuilderService then removes the new project.
            await Assert.ThrowsAsync<PdfException>(() => NewVersionAsync(chain, versions, invalid));
            // The failed import must not leave a version behind.
            Assert.Empty(versions.GetAllVersions());

            var locked = new PdfDocument();
            locked.AddPage();
            // Encrypted with a user password, so opening it needs the password held in
            // TypedPasswords.
            locked.SecuritySettings.UserPassword = "s3cret";
            string lockedPath = Path.Combine(chain.Root.Root, "locked.pdf");
            locked.Save(lockedPath);
            // TypedPasswords is keyed by path: the wrong password makes the import throw, and
            // saving the right one under the same path replaces it, so the next import succeeds.
            chain.Passwords.SavePassword(lockedPath, "wrong");
            await Assert.ThrowsAsync<PdfException>(() => chain.Processing.GetOrCreateDocument(new VersionDocument { Path = lockedPath }, false, CancellationToken.None));
            chain.Passwords.SavePassword(lockedPath, "s3cret");
            Assert.NotNull(await chain.Processing.GetOrCreateDocument(new VersionDocument { Path = lockedPath }, false, CancellationToken.None));

            // A location below a file: NewProjectWindowViewModel.Validate stops there, and the storage root cannot be set to it.
            string underFile = Path.Combine(lockedPath, "projects");
            var settings = new FileStorageSettings(null, false);
            Assert.False(new ValidationService(settings, new FileService()).IsProjectLocationValid(underFile, out string message));
            Assert.False(string.IsNullOrEmpty(message));
            Assert.ThrowsAny<IOException>(() => settings.SetRootPath(underFile, false));
        }
    }
}
