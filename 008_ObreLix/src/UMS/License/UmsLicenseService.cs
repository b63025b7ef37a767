/*
 * Decides which license is in force by choosing between a user license parsed from the stored
 * access token, a company license token held in auth storage, and a license token read from a
 * file, and exposes mode, sign-in state and per-license settings from that choice. Each read goes
 * through the GetUserLicense, GetCachedCompanyLicense and GetLicenseFromFile helpers, which
 * reparse a token only when its text changes and cache the result in fields. ActiveLicense prefers
 * a valid user license and falls back to the company license, and the LicenseMode and
 * SignInRequired rules build on that choice. RefreshLicenseAsync refreshes the tokens through the
 * auth client, updates the offline and missing-company flags, and raises LicenseChanged or
 * LicenseError. Most public getters catch exceptions, log them and return a fixed fallback value.
 */
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using QualeZo.Services.License.Models;
using QualeZo.Utils;
using ObreLix.Services.Logging;
using ObreLix.UMS.ApiClient;
using ObreLix.UMS.ApiClient.Models;
using ObreLix.UMS.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.UMS.License
{
    public class UmsLicenseService : IUmsLicenseService
    {
        private readonly IAuthClient authClient;
        private readonly IAuthStorage authStorage;
        private readonly ILicenseFileProvider licenseFileProvider;
        private readonly ILogger logger;

        /// <summary>
        /// Set by SignInUser and cleared by SignOut; while false in CompanyAndUserLicense mode,
        /// SignInRequired reports true even though a company license could be used.
        /// </summary>
        private bool userTriedToLogin = false;

        /// <summary>
        /// The three cached parsed licenses hold the object built from the last token seen, so
        /// repeated reads of an unchanged token return the same instance rather than a fresh parse.
        /// </summary>
        private IUmsLicense fileLicense;
        private IUmsLicense cachedCompanyLicense;
        private IUmsLicense cachedUserLicense;

        /// <summary>
        /// Reflects only the most recent auth client call: SignInUser and RefreshLicenseAsync both
        /// reset it and then set it from their last ErrorType.
        /// </summary>
        private bool offline;

        public UmsLicenseService(IAuthClient _authClient, IAuthStorage _authStorage, ILicenseFileProvider licenseFileProvider, ILogger _logger)
        {
            authClient = _authClient;
            authStorage = _authStorage;
            logger = _logger;
            this.licenseFileProvider = licenseFileProvider;
        }

        public bool IsSignInEnabled()
        {
            // Sign-in is offered when there is no usable license, or when the license allows both
            // company and user licensing.
            return LicenseMode == LicenseMode.Unlicensed || LicenseMode == LicenseMode.CompanyAndUserLicense;
        }

        public async Task SignOut()
        {
            // LicenseChanged is raised before the user tokens are invalidated, and
            // RefreshLicenseAsync may raise it again once the remaining licenses are re-evaluated.
            LicenseChanged?.Invoke(this, EventArgs.Empty);
            authStorage.InvalidateUserTokens();
            userTriedToLogin = false;
            await RefreshLicenseAsync(CancellationToken.None);
        }

        public LicenseExtraInformation LicenseExtraInformation => ActiveLicense?.LicenseExtraInformation;
        public LicenseMode LicenseMode
        {
            get
            {
                if (ActiveLicense is null)
                    return LicenseMode.Unlicensed;

                // This first test accepts an expired or read-only license. For example, an expired
                // company license that does not enable user licensing still yields CompanyLicense
                // here instead of falling through to Unlicensed on the stricter test below.
                if (IsLicenseValid(ActiveLicense, false, true) && ActiveLicense.IsLicenseExpired() && !ActiveLicense.UserLicensingMethodEnabled)
                    return LicenseMode.CompanyLicense;

                // From here on the license must be unexpired and read-write, otherwise the mode is
                // Unlicensed.
                if (!IsLicenseValid(ActiveLicense, true))
                    return LicenseMode.Unlicensed;

                if (ActiveLicense.CompanyLicensingMethodEnabled && ActiveLicense.UserLicensingMethodEnabled)
                    return LicenseMode.CompanyAndUserLicense;

                if (ActiveLicense.CompanyLicensingMethodEnabled)
                    return LicenseMode.CompanyLicense;

                // A valid license that does not enable company licensing maps to Unlicensed, so a
                // user-only license lands here.
                return LicenseMode.Unlicensed;
            }
        }
        public string GetEmail()
        {
            try
            {
                return ActiveLicense?.GetEmail();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetOCRKey", ex));
                return null;
            }
        }

        public bool SignInRequired
        {
            get
            {
                // A valid user license (unexpired and read-write) never requires sign-in, whatever
                // the mode.
                IUmsLicense userLicense = GetUserLicense();
                if (IsLicenseValid(userLicense, true))
                    return false;

                // Only the Unlicensed and CompanyAndUserLicense modes can require sign-in;
                // CompanyLicense returns false here.
                if (LicenseMode is not LicenseMode.Unlicensed and not LicenseMode.CompanyAndUserLicense)
                    return false;

                // In the mixed mode the user is asked to sign in once, until SignInUser has been
                // called at least once.
                if (LicenseMode == LicenseMode.CompanyAndUserLicense && !userTriedToLogin)
                    return true;

                // After that attempt, sign-in is required again only if the active license fails
                // the full expiry and read-write test.
                if (LicenseMode == LicenseMode.CompanyAndUserLicense && !IsLicenseValid(ActiveLicense, true))
                    return true;

                if (LicenseMode == LicenseMode.Unlicensed)
                    return true;

                return false;
            }
        }

        public bool CanSkipLogin => LicenseMode is LicenseMode.CompanyLicense or LicenseMode.CompanyAndUserLicense;

        public async Task<ErrorType> SignInUser()
        {
            try
            {
                // userTriedToLogin is set before the one-time-code check, so a call with no code
                // still counts as an attempt and returns None without contacting the server.
                offline = false;
                userTriedToLogin = true;
                if (!authStorage.HasOneTimeAuthCode())
                    return ErrorType.None;

                ErrorType errorType = await authClient.RefreshTokensWithOneTimeCodeAsync();

                // A call that reports success but leaves no valid access token in storage is
                // reported as Unauthorized.
                if (errorType == ErrorType.None && !authStorage.IsAccessTokenValid())
                    return ErrorType.Unauthorized;

                if (errorType == ErrorType.Network)
                    offline = true;

                return errorType;
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in SignInUser", ex));
                return ErrorType.Application;
            }
        }

        /// <summary>
        /// Refreshes the access token if possible and, unless a standalone user license already
        /// suffices, refreshes the company license. Returns ActiveLicense on every path, including
        /// failures.
        /// </summary>
        public async Task<ILicense> RefreshLicenseAsync(CancellationToken cancellationToken)
        {
            try
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "Refreshing license...", null));
                offline = false;
                OrgTokenIsMissing = false;

                ErrorType errorType = ErrorType.None;
                // The access token is refreshed only while the refresh token is still valid;
                // otherwise errorType stays None and offline ends up false at this step.
                if (authStorage.IsRefreshTokenValid())
                {
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Refreshing access token...", null));
                    errorType = await authClient.RefreshAccessTokenAsync();
                }

                offline = errorType == ErrorType.Network;

                IUmsLicense userLicense = GetUserLicense();

                // A valid user license that does not enable company licensing needs no company
                // token, so the method stops early here.
                if (IsLicenseValid(userLicense, true) && !userLicense.CompanyLicensingMethodEnabled)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Information, "User license is valid, and company licensing method is not enabled. Exiting RefreshLicenseAsync...", null));
                    LicenseChanged?.Invoke(this, EventArgs.Empty);
                    return ActiveLicense;
                }

                // These locals shadow the cached fields of the same names, but the helpers also
                // update those fields as they run.
                IUmsLicense fileLicense = GetLicenseFromFile();
                IUmsLicense cachedCompanyLicense = GetCachedCompanyLicense();
                string companyClaim = fileLicense.GetCompany();
                string companySubject = cachedCompanyLicense.GetSubject();

                // The company id comes from the file license first and falls back to the claim in
                // the company token already in storage. The subject is always taken from the
                // stored company token.
                if (string.IsNullOrEmpty(companyClaim))
                {
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Company id is missing in file license", null));
                    companyClaim = cachedCompanyLicense.GetCompany();
                }

                if (string.IsNullOrEmpty(companyClaim))
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "Company id is missing", null));
                    // With no company id the company license cannot be requested, so
                    // OrgTokenIsMissing is set and the method returns without raising
                    // LicenseChanged.
                    OrgTokenIsMissing = true;
                    return ActiveLicense;
                }

                logger?.Log(new LogEntry(LoggingEventType.Information, "Refreshing company license...", null));

                errorType = await authClient.RefreshLicenseAsync(companyClaim, companySubject);

                // Storage is read again after the call so the check below sees any company token
                // written during the refresh.
                cachedCompanyLicense = GetCachedCompanyLicense();

                // If the refresh failed for a reason other than Unauthorized, for example Network,
                // and the stored company license fails the full expiry and read-write test, the
                // file license token is stored as the company token. An Unauthorized result never
                // triggers this fallback.
                if (errorType != ErrorType.None && errorType != ErrorType.Unauthorized && !IsLicenseValid(cachedCompanyLicense, true))
                    authStorage.SetCompanyLicenseToken(fileLicense.Token);

                // This overwrites the offline value set after the access-token refresh, so the
                // company-license call decides the final state.
                offline = errorType == ErrorType.Network;

                LicenseChanged?.Invoke(this, EventArgs.Empty);

                return ActiveLicense;
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in RefreshLicenseAsync", ex));
                // Subscribers to LicenseError receive the exception, while the caller still gets a
                // license back instead of a thrown error.
                LicenseError?.Invoke(this, ex);

                return ActiveLicense;
            }
        }

        /// <summary>
        /// Ranks licenses for OCR settings: a file license counts even when expired or read-only, a
        /// user license must pass the full test, and the stored company license may be expired or
        /// read-only. It returns a new invalid license when none qualifies.
        /// </summary>
        private IUmsLicense GetSourceLicense()
        {
            IUmsLicense license = GetLicenseFromFile();
            if (IsLicenseValid(license, false, true))
                return license;

            license = GetUserLicense();
            if (IsLicenseValid(license, true))
                return license;

            license = GetCachedCompanyLicense();
            if (IsLicenseValid(license, false, true))
                return license;

            return InvalidLicense();
        }

        private IUmsLicense GetLicenseFromFile()
        {
            try
            {
                if (!licenseFileProvider.LicenseFileExist())
                {
                    fileLicense = InvalidLicense();
                    return fileLicense;
                }

                var licenseTokenFromFile = licenseFileProvider.GetLicenseFromFile();
                // The file token is compared with the cached one, so the file license is parsed
                // again only when its text changes. A missing file or a read error resets the
                // cache to an invalid license.
                if (licenseTokenFromFile != fileLicense?.Token)
                    fileLicense = new UmsLicense(licenseTokenFromFile);

                return fileLicense;
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetLicenseFromFile", ex));
                fileLicense = InvalidLicense();
                return fileLicense;
            }
        }

        private IUmsLicense GetCachedCompanyLicense()
        {
            try
            {
                string companyLicenseToken = authStorage.GetCompanyLicenseToken();

                // An empty or missing token gives a fresh invalid license on each call, and a
                // changed token gives a new parse; an unchanged token returns the cached object.
                if (string.IsNullOrEmpty(companyLicenseToken))
                    cachedCompanyLicense = InvalidLicense();
                else if (companyLicenseToken != cachedCompanyLicense?.Token)
                    cachedCompanyLicense = new UmsLicense(companyLicenseToken);

                return cachedCompanyLicense;
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetCachedCompanyLicense", ex));
                cachedCompanyLicense = InvalidLicense();
                return cachedCompanyLicense;
            }
        }

        private IUmsLicense GetUserLicense()
        {
            try
            {
                string accessToken = authStorage.GetAccessToken();

                // Uses the same caching rule as the company license, keyed on the stored access
                // token.
                if (string.IsNullOrEmpty(accessToken))
                    cachedUserLicense = InvalidLicense();
                else if (accessToken != cachedUserLicense?.Token)
                    cachedUserLicense = new UmsLicense(accessToken);

                return cachedUserLicense;
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetUserLicense", ex));
                cachedUserLicense = InvalidLicense();
                return cachedUserLicense;
            }
        }

        /// <summary>
        /// The defaults demand both an unexpired and a read-write license. Callers pass
        /// checkExpiration false and allowReadWrite true to accept company or file licenses that
        /// are expired or read-only.
        /// </summary>
        private bool IsLicenseValid(IUmsLicense license, bool checkExpiration = true, bool allowReadWrite = false)
        {
            if (license == null)
                return false;

            if (license == QualeZo.Services.License.License.Invalid())
                return false;

            // The version is checked against the fixed string "1.0" whatever the other flags are.
            if (!license.IsLicenseVersionValid("1.0"))
                return false;

            if (checkExpiration && license.IsLicenseExpired())
                return false;

            if (!allowReadWrite && !license.IsLicenseReadWrite())
                return false;

            return true;
        }

        private IUmsLicense ActiveLicense
        {
            get
            {
                IUmsLicense userLicense = GetUserLicense();
                IUmsLicense cachedCompanyLicense = GetCachedCompanyLicense();

                // The user license must be unexpired and read-write to win. The company license is
                // accepted even when expired or read-only, and ActiveLicense returns a new invalid
                // license rather than null when neither passes.
                if (IsLicenseValid(userLicense, true))
                    return userLicense;

                if (IsLicenseValid(cachedCompanyLicense, false, true))
                    return cachedCompanyLicense;

                return InvalidLicense();
            }
        }

        private IUmsLicense InvalidLicense()
        {
            return new UmsLicense(null);
        }

        public bool Offline => offline;
        public bool OrgTokenIsMissing { get; private set; } = false;
        public bool IsSignedIn()
        {
            // True only when the license ActiveLicense chose is the cached user license instance
            // and it also passes the full validity test.
            return ActiveLicense == GetUserLicense() && IsLicenseValid(ActiveLicense, true);
        }
        public string Token => ActiveLicense?.Token;

        public event EventHandler? LicenseChanged;
        public event EventHandler<Exception>? LicenseError;

        public bool IsLicenseVersionValid(string expectedLicenseVersion)
        {
            try
            {
                return ActiveLicense != null && ActiveLicense.IsLicenseVersionValid(expectedLicenseVersion);
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in IsLicenseVersionValid", ex));
                return false;
            }
        }

        public bool IsLicenseExpired()
        {
            try
            {
                return ActiveLicense != null && ActiveLicense.IsLicenseExpired();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in IsLicenseExpired", ex));
                // An exception here is treated as an expired license rather than a valid one.
                return true;
            }
        }

        public bool IsLicenseReadWrite()
        {
            try
            {
                return ActiveLicense != null && ActiveLicense.IsLicenseReadWrite();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in IsLicenseReadWrite", ex));
                return false;
            }
        }

        public ValidationResponse Validate(string product)
        {
            try
            {
                // A listed product with read-write access is Enabled, a listed product without it
                // is ReadOnly, and an unlisted product is NotFound.
                var contains = ActiveLicense != null && ActiveLicense.ContainsProduct(product);
                var read = IsLicenseReadWrite();

                if (contains && read)
                    return ValidationResponse.Enabled;

                return contains
                    ? ValidationResponse.ReadOnly
                    : ValidationResponse.NotFound;
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in Validate", ex));
                return ValidationResponse.NotFound;
            }
        }
        public List<Feature> GetActiveFeatures()
        {
            try
            {
                // Returns all the features the current license has access to.
                Dictionary<string, Feature> descriptionToEnum = EnumHelpers.GetDescriptionToEnumMapping<Feature>();

                // Products are matched by their string form against the enum descriptions; names
                // with no matching description are dropped. A null product list makes Where throw,
                // and the catch below turns that into an empty list.
                IEnumerable<Newtonsoft.Json.Linq.JToken>? products = ActiveLicense.GetProducts();

                List<Feature> actives = products
                    .Where(product => descriptionToEnum.ContainsKey(product.ToString()))
                    .Select(product => descriptionToEnum[product.ToString()])
                    .ToList();

                return actives;
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetActiveFeatures", ex));
                return new List<Feature>();
            }
        }

        public List<Customization> GetActiveCustomizations()
        {
            try
            {
                // Returns all the customizations the current license has access to.
                Dictionary<string, Customization> descriptionToEnum = EnumHelpers.GetDescriptionToEnumMapping<Customization>();

                // Uses the same description matching as GetActiveFeatures, but against
                // Customization values.
                IEnumerable<Newtonsoft.Json.Linq.JToken>? products = ActiveLicense.GetProducts();

                var actives = products
                    .Where(product => descriptionToEnum.ContainsKey(product.ToString()))
                    .Select(product => descriptionToEnum[product.ToString()])
                    .ToList();

                return actives;
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetActiveCustomizations", ex));
                return new List<Customization>();
            }
        }

        public bool GetEmbeddedModeDefaultOff()
        {
            try
            {
                // Defaults to true when no value is available or reading it fails.
                return ActiveLicense?.EmbeddedModeDefaultOff() ?? true;
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetEmbeddedModeDefaultOff", ex));
                return true;
            }
        }

        public int GetMaxCacheSize()
        {
            try
            {
                // Falls back to -1 when the value is unavailable or cannot be read.
                return ActiveLicense?.GetMaxCacheSize() ?? -1;
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetMaxCacheSize", ex));
                return -1;
            }
        }

        public List<string>? GetOverrideFonts()
        {
            try
            {
                if (ActiveLicense == null)
                    return new List<string>();
                return ActiveLicense.GetOverrideFonts();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetOverrideFonts", ex));
                return new List<string>();
            }

        }

        #region OCR license repository implementation

        public string GetAzureExtractionEndpoint()
        {
            try
            {
                return ActiveLicense?.GetAzureExtractionEndpoint();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetAzureExtractionEndpoint", ex));
                return null;
            }
        }
        public string GetAzureExtractionKey()
        {
            try
            {
                return ActiveLicense?.GetAzureExtractionKey();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetAzureExtractionKey", ex));
                return null;
            }
        }
        public string GetOCREndpoint()
        {
            try
            {
                // OCR settings come from the GetSourceLicense ranking, which favours the file
                // license. The active license is consulted only if that lookup yields null.
                return GetSourceLicense()?.GetOCREndpoint() ?? ActiveLicense?.GetOCREndpoint();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetOCREndpoint", ex));
                return null;
            }
        }
        public string GetOCRKey()
        {
            try
            {
                // Uses the same source-then-active fallback as GetOCREndpoint.
                return GetSourceLicense()?.GetOCRKey() ?? ActiveLicense?.GetOCRKey();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetOCRKey", ex));
                return null;
            }
        }
        #endregion

        public string GetSubject()
        {
            try
            {
                return ActiveLicense?.GetSubject();
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetSubject", ex));
                return null;
            }
        }

        public string GetCompany()
        {
            try
            {
                return ActiveLicense?.GetCompany();
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetCompany", ex));
                return null;
            }
        }

        public OpenAIInformation GetOpenAIInformation()
        {
            try
            {
                return ActiveLicense?.GetOpenAIInformation();
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetOpenAIInformation", ex));
                return null;
            }
        }

        public string GetPreferredDataStorageRegion()
        {
            try
            {
                return ActiveLicense?.GetPreferredDataStorageRegion();
            }
            catch (Exception ex)
            {
                // Unlike the other getters, this logs through the global core logger instead of
                // the injected one.
                QualeZo.CoreGlobals.Logger?.Error("GetPreferredDataStorageRegion", ex);
                return null;
            }
        }

        public string GetSuralinkToken()
        {
            try
            {
                return ActiveLicense?.GetSuralinkToken();
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Exception thrown in GetSuralinkToken", ex));
                return null;
            }
        }
    }
}
