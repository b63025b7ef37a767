/*
 * Declares the license facade: it refreshes the license asynchronously, validates products,
 * exposes features, customizations, service endpoints and keys, and tracks sign-in and offline
 * state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QualeZo.Services.License.Enums;
using QualeZo.Services.License.Models;

namespace QualeZo.Services.License {
  public interface ILicenseService {
    string Token { get; }
    /// <summary>
    /// The cancellation token defaults to none, so callers may omit it.
    /// </summary>
    Task<ILicense> RefreshLicenseAsync(CancellationToken cancellationToken = default);
    bool IsLicenseVersionValid(string expectedLicenseVersion);
    bool IsLicenseExpired();
    bool IsLicenseReadWrite();
    /// <summary>
    /// Gives NotFound, ReadOnly or Enabled for the given product name.
    /// </summary>
    ValidationResponse Validate(string product);
    List<Feature> GetActiveFeatures();
    List<Customization> GetActiveCustomizations();
    bool GetEmbeddedModeDefaultOff();
    int GetMaxCacheSize();
    List<string> GetOverrideFonts();
    string GetAzureExtractionEndpoint();
    string GetAzureExtractionKey();
    string GetOCREndpoint();
    string GetOCRKey();
    string GetSubject();
    string GetCompany();
    bool Offline { get; }
    bool OrgTokenIsMissing { get; }
    bool IsSignedIn();
    OpenAIInformation GetOpenAIInformation();
    string GetPreferredDataStorageRegion();
    string GetSuralinkToken();
    /// <summary>
    /// LicenseChanged carries no data, while LicenseError passes along the exception that occurred.
    /// </summary>
    event EventHandler LicenseChanged;
    event EventHandler<Exception> LicenseError;
    bool IsSignInEnabled();
    Task SignOut();
    LicenseExtraInformation LicenseExtraInformation { get; }
    LicenseMode LicenseMode { get; }
    string GetEmail();
  }
}
