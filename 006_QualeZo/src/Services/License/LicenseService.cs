using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QualeZo.Resources;
using QualeZo.Services.Api;
using QualeZo.Services.IsolatedStorage;
using QualeZo.Services.License.Enums;
using QualeZo.Services.License.Models;
using QualeZo.Utils;

namespace QualeZo.Services.License
{
    /// <summary>
    /// Company licence: the company in the licence file (path given by the subclass) is sent to the
    /// admin API for a fresh token; an accepted token is kept in isolated storage. A refusal leaves
    /// no licence; when the API cannot be reached, the kept token, else the file token, stays
    /// active. No token is made here.
    /// </summary>
    public abstract class LicenseService : ILicenseService
    {
        /// <summary>
        /// Storage key for the last accepted company token. A refusal overwrites it with an empty
        /// string, so a later refresh cannot fall back to the refused token.
        /// </summary>
        public const string CompanyLicenseCacheKey = "CompanyLicenseToken";
        private readonly string expectedLicenseVersion;
        private readonly IApiService apiService;
        private readonly IIsolatedStorage isolatedStorage;
        private readonly IFileService fileService;
        /// <summary>
        /// Starts invalid, so Token and every getter answer from an invalid licence until a refresh
        /// succeeds.
        /// </summary>
        private License activeLicense = License.Invalid();
        /// <summary>
        /// Set only when the API refuses, and reset at the start of each refresh.
        /// </summary>
        private bool refused;

        protected LicenseService(string expectedLicenseVersion, IApiService apiService, IIsolatedStorage isolatedStorage, IFileService fileService)
        {
            this.expectedLicenseVersion = expectedLicenseVersion;
            this.apiService = apiService;
            this.isolatedStorage = isolatedStorage;
            this.fileService = fileService;
        }

        public event EventHandler LicenseChanged;
        public event EventHandler<Exception> LicenseError;

        public string Token => activeLicense.Token;
        /// <summary>
        /// True only when the last request failed with no HTTP status, meaning no response arrived.
        /// An HTTP error status leaves this false.
        /// </summary>
        public bool Offline { get; private set; }
        public bool OrgTokenIsMissing { get; private set; }
        public LicenseExtraInformation LicenseExtraInformation => activeLicense.LicenseExtraInformation;
        public LicenseMode LicenseMode => LicenseMode.CompanyLicense;

        /// <summary>
        /// Where the licence file lies.
        /// </summary>
        protected abstract string GetLicensePath();

        public async Task<ILicense> RefreshLicenseAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                string path = GetLicensePath();
                // A missing file gives null. The text is trimmed so surrounding whitespace does
                // not become part of the token.
                License fileLicense = ReadLicense(fileService.FileExists(path) ? fileService.ReadAllText(path).Trim() : null);
                License cachedLicense = ReadLicense(isolatedStorage.GetValue(CompanyLicenseCacheKey, null));
                // The file's company wins. The kept token's company is used only when the file
                // names none.
                string company = fileLicense.GetCompany() ?? cachedLicense.GetCompany();
                OrgTokenIsMissing = string.IsNullOrEmpty(company);
                // Both flags are cleared before the request, so an earlier offline or refused
                // state does not carry over.
                Offline = false;
                refused = false;
                // With no company, no request is made and the kept token stands as read.
                if (!OrgTokenIsMissing)
                {
                    cachedLicense = await RequestCompanyLicenseAsync(company, cachedLicense, cancellationToken).ConfigureAwait(false);
                }
                // The order matters. A refusal always wins, even over a usable file token. Next
                // comes the kept or new token, if its version matches and it has not expired.
                // Otherwise the file token is used, and it is not checked here.
                activeLicense = refused ? License.Invalid() : IsUsable(cachedLicense) ? cachedLicense : fileLicense;
                // Raised after every completed refresh, even when the licence did not change.
                LicenseChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Any failure keeps the previous active licence and raises no LicenseChanged. The
                // flags already cleared above stay cleared.
                CoreGlobals.Logger?.Error("RefreshLicenseAsync", e);
                LicenseError?.Invoke(this, e);
            }
            // Reached on both paths, so after a failure the caller gets the previous licence.
            return activeLicense;
        }

        /// <summary>
        /// Asks the admin API for a new company token; a body status of 1 or 2 is a refusal and
        /// drops the kept token, a network failure keeps it and marks the service offline.
        /// </summary>
        private async Task<License> RequestCompanyLicenseAsync(string company, License cachedLicense, CancellationToken cancellationToken)
        {
            // The subject comes from the kept token. Without one, a new random string is sent on
            // every request until a token is kept.
            var request = new JObject
            {
                new JProperty("hashId", Util.GetHashedId()),
                new JProperty("version", expectedLicenseVersion),
                new JProperty(License.KeyCompany, company),
                new JProperty(License.KeySubject, cachedLicense.GetSubject() ?? Util.GenerateRandomString(32))
            };
            try
            {
                JObject reply = JObject.Parse(await apiService.PostStringAsJsonAsync(request.ToString(), Urls.PostNewLicenseToken, cancellationToken).ConfigureAwait(false));
                // A reply without a status reads as 0 and is treated like any other status that is
                // not a refusal.
                int status = (int?)reply["status"] ?? 0;
                string token = (string)reply["token"];
                // A refusal clears the kept token, and RefreshLicenseAsync then chooses no licence
                // at all.
                if (status == 1 || status == 2)
                {
                    refused = true;
                    isolatedStorage.SetValue(CompanyLicenseCacheKey, string.Empty);
                    return License.Invalid();
                }
                // A reply with neither a refusal nor a token returns the previous kept token
                // unchanged.
                if (!string.IsNullOrEmpty(token))
                {
                    isolatedStorage.SetValue(CompanyLicenseCacheKey, token);
                    return new License(token);
                }
            }
            catch (HttpRequestException e)
            {
                CoreGlobals.Logger?.Error("RequestCompanyLicenseAsync", e);
                // Only HttpRequestException is handled here. A reply that is not JSON goes up to
                // the handler in RefreshLicenseAsync.
                Offline = e.StatusCode == null;
            }
            return cachedLicense;
        }

        /// <summary>
        /// A token that cannot be read counts as no licence.
        /// </summary>
        private static License ReadLicense(string token)
        {
            try
            {
                // Only format and JSON errors become an invalid licence. Any other exception
                // propagates to RefreshLicenseAsync.
                return new License(token);
            }
            catch (Exception e) when (e is FormatException || e is Newtonsoft.Json.JsonException)
            {
                CoreGlobals.Logger?.Error("ReadLicense", e);
                return License.Invalid();
            }
        }

        /// <summary>
        /// Applied only to the kept or new token, never to the file token.
        /// </summary>
        private bool IsUsable(License license) => license.IsLicenseVersionValid(expectedLicenseVersion) && !license.IsLicenseExpired();

        /// <summary>
        /// The parameter hides the field, so this checks the version the caller passes, not the one
        /// given to the service.
        /// </summary>
        public bool IsLicenseVersionValid(string expectedLicenseVersion) => activeLicense.IsLicenseVersionValid(expectedLicenseVersion);
        public bool IsLicenseExpired() => activeLicense.IsLicenseExpired();
        public bool IsLicenseReadWrite() => activeLicense.IsLicenseReadWrite();

        /// <summary>
        /// A product on a read-write licence is Enabled; on any other licence it is ReadOnly.
        /// </summary>
        public ValidationResponse Validate(string product)
        {
            // A product missing from the licence is NotFound whatever the licence mode.
            if (!activeLicense.ContainsProduct(product))
            {
                return ValidationResponse.NotFound;
            }
            return IsLicenseReadWrite() ? ValidationResponse.Enabled : ValidationResponse.ReadOnly;
        }

        public List<Feature> GetActiveFeatures() => GetActive<Feature>();
        public List<Customization> GetActiveCustomizations() => GetActive<Customization>();

        /// <summary>
        /// Products whose text matches no description of T are dropped. Licence order and
        /// duplicates are kept.
        /// </summary>
        private List<T> GetActive<T>() where T : Enum
        {
            Dictionary<string, T> byDescription = EnumHelpers.GetDescriptionToEnumMapping<T>();
            return activeLicense.GetProducts()
                .Select(product => product.ToString())
                .Where(byDescription.ContainsKey)
                .Select(product => byDescription[product])
                .ToList();
        }

        public bool GetEmbeddedModeDefaultOff() => activeLicense.EmbeddedModeDefaultOff();
        public int GetMaxCacheSize() => activeLicense.GetMaxCacheSize();
        public List<string> GetOverrideFonts() => activeLicense.GetOverrideFonts();
        public string GetAzureExtractionEndpoint() => activeLicense.GetAzureExtractionEndpoint();
        public string GetAzureExtractionKey() => activeLicense.GetAzureExtractionKey();
        public string GetOCREndpoint() => activeLicense.GetOCREndpoint();
        public string GetOCRKey() => activeLicense.GetOCRKey();
        public string GetSubject() => activeLicense.GetSubject();
        public string GetCompany() => activeLicense.GetCompany();
        public string GetEmail() => activeLicense.GetEmail();
        public OpenAIInformation GetOpenAIInformation() => activeLicense.GetOpenAIInformation();
        public string GetPreferredDataStorageRegion() => activeLicense.GetPreferredDataStorageRegion();
        public string GetSuralinkToken() => activeLicense.GetSuralinkToken();

        /// <summary>
        /// A company licence has no sign-in.
        /// </summary>
        public bool IsSignedIn() => false;
        /// <summary>
        /// A company licence always reports sign-in as off.
        /// </summary>
        public bool IsSignInEnabled() => false;

        /// <summary>
        /// There is nothing to sign out of, so this returns an already completed task.
        /// </summary>
        public Task SignOut()
        {
            return Task.CompletedTask;
        }
    }
}
