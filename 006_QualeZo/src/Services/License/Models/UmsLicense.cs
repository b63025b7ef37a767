/*
 * Holds token cache keys and licensing-method keys, and declares IUmsLicense, which adds expiry,
 * read-write, product, endpoint and account queries to ILicense.
 */
using System.Collections.Generic;
using QualeZo.Services.License.Enums;
using QualeZo.Services.License.Models;
using Newtonsoft.Json.Linq;

namespace QualeZo.Services.License.Models {
  public static class LicenseContants {
    /// <summary>
    /// Key names under which the refresh token and the access token are cached.
    /// </summary>
    public const string UMS_REFRESH_TOKEN_CACHE_KEY = "RefreshToken";
    public const string UMS_ACCESS_TOKEN_CACHE_KEY = "UmsToken";

    /// <summary>
    /// Key for the licensing methods; the two values below equal the LicensingMethod member names.
    /// </summary>
    public const string KEY_LICENSING_METHODS = "licensingMethods";
    public const string COMPANY_LICENSING_METHOD_KEY = "CompanyLevelLicensing";
    public const string USER_LICENSING_METHOD_KEY = "UserLevelLicensing";
  }
}

namespace QualeZo.Services.License {
  /// <summary>
  /// Declared in QualeZo.Services.License, although the constants above sit in the Models
  /// namespace; GetProducts hands back raw JSON as a JArray.
  /// </summary>
  public interface IUmsLicense : ILicense {
    bool UserLicensingMethodEnabled { get; }
    bool CompanyLicensingMethodEnabled { get; }
    LicenseExtraInformation LicenseExtraInformation { get; }
    bool IsLicenseExpired();
    bool IsLicenseReadWrite();

    JArray GetProducts();
    bool EmbeddedModeDefaultOff();
    int GetMaxCacheSize();
    string GetAzureExtractionEndpoint();
    string GetAzureExtractionKey();
    string GetOCREndpoint();
    string GetOCRKey();
    string GetSubject();
    string GetCompany();
    string GetEmail();
    OpenAIInformation GetOpenAIInformation();
    string GetPreferredDataStorageRegion();
    string GetSuralinkToken();
    List<string> GetOverrideFonts();
  }
}
