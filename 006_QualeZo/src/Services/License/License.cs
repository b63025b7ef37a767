/*
 * Reads license entitlements from the claims of a token payload held by a JWTObject: each getter
 * looks up one named claim and, when it is absent, returns null, an empty string, a fixed default
 * or another claim. The "lic" claim is a JSON array of product strings, and several methods scan
 * it through GetProducts, some matching whole entries and some matching a prefix and reading the
 * text after it. Read-write access combines that list with the "exp" expiry and a version check
 * that also needs a company or audience claim. Equality and hashing depend only on the token
 * string, and Invalid hands out one shared instance built from a null token.
 */
using QualeZo.Services.License.Enums;
using QualeZo.Services.License.Models;
using QualeZo.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Services.License
{
    public class License : ILicense, ICloneable
    {
        private const string keyAudience = "aud";
        private const string keyLicenseProducts = "lic";
        public const string KeyOcr = "ocr";
        public const string KeyOcrUrl = "ocrurl";
        private const string keyExpiry = "exp";
        private const string keyVersion = "version";
        private const string keyExctractionKey = "extractionKey";
        private const string keyExtractionUrl = "extractionurl";
        private const string keyFeedbackUrl = "feedbackUrl";
        public const string KeySubject = "sub";
        public const string KeyCompany = "company";
        public const string KeyEmail = "email";
        public const string keyOpenAIEndpointUrl = "openAIEndpointUrl";
        public const string keyOpenAIApiKey = "openAIApiKey";
        public const string keyOpenAIModelDeploymentName = "openAIModelDeploymentName";
        public const string keyOpenAIEmbeddingsModelDeploymentName = "openAIEmbeddingsModelDeploymentName";
        public const string KeyPreferredDataStorageRegion = "preferredDataStorageRegion";
        public const string KeySuralinkApiToken = "suralinkApiToken";

        public string Token => licenseJwt?.Token;
        public JObject TokenPayload => licenseJwt?.TokenPayload;
        public JSAddinInformation JSAddinInformation { get; private set; }
        public LicenseExtraInformation LicenseExtraInformation { get; set; }
        /// <summary>
        /// Built once from a null token; Invalid returns this same object on every call, and Equals
        /// treats it as equal to any License with the same Token.
        /// </summary>
        private static License InvalidLicense = new License(null);
        private readonly JWTObject licenseJwt;

        public License(string authToken)
        {
            licenseJwt = new JWTObject(authToken);
        }

        public License(string authToken, JSAddinInformation jsAddinInformation)
        {
            licenseJwt = new JWTObject(authToken);
            JSAddinInformation = jsAddinInformation;
        }

        public static License Invalid()
        {
            return InvalidLicense;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and the result is false when the payload has no
        /// "lic" array, because GetProducts then yields an empty array.
        /// </summary>
        public bool ContainsProduct(string productName)
        {
            foreach (var product in GetProducts())
            {
                string productNameFound = (string)product;
                if (productName == productNameFound)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the date parts are compared, so a license whose exp is 10:00 UTC today still counts
        /// as active until the next UTC day begins. Without an exp claim GetActiveUntil returns
        /// DateTime(0), which is earlier than any current date, so the license counts as expired.
        /// </summary>
        public bool IsLicenseExpired()
        {
            var expireDate = GetActiveUntil();
            return expireDate.Date < DateTime.UtcNow.Date;
        }

        public bool IsLicenseReadWrite()
        {
            var products = GetProducts();
            // An empty product list means no read-write access, even before the expiry and version
            // checks run.
            if (products.Count == 0)
            {
                return false;
            }

            // A single entry equal to the view-only description is enough to block write access.
            bool viewonly = products.Any(product => product.Value<string>() == LicenseState.ViewOnlyMode.GetDescription());
            bool expired = IsLicenseExpired();
            bool isVersionValid = IsLicenseVersionValid("1.0");

            return !viewonly && !expired && isVersionValid;
        }

        /// <summary>
        /// Every entry that starts with the override-fonts prefix adds its remaining text, split on
        /// "/" with empty pieces dropped and each piece trimmed; for example,
        /// "&lt;prefix&gt;Arial/Calibri//" gives "Arial" and "Calibri". When no entry matches, the
        /// result is an empty list.
        /// </summary>
        public List<string> GetOverrideFonts()
        {
            var overrideFonts = GetProducts()
                .Where(productName => productName.Value<string>().StartsWith(Customization.MultipleOverrideFonts.GetDescription()))
                .SelectMany(overrideFontsProduct => overrideFontsProduct.Value<string>().Substring(
                    Customization.MultipleOverrideFonts.GetDescription().Length).Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries))
                .Select(font => font.Trim());

            if (overrideFonts.Any())
            {
                return overrideFonts.ToList();
            }
            return new List<string>();
        }

        /// <summary>
        /// Only the first entry with the cache-size prefix is used, and the text after the prefix
        /// is parsed as an int, so "&lt;prefix&gt;500" returns 500. If no entry matches, or the
        /// parse throws and is logged, the result is -1.
        /// </summary>
        public int GetMaxCacheSize()
        {
            var products = GetProducts();
            try
            {
                var cacheSizeProduct = products.FirstOrDefault(product => product.Value<string>().StartsWith(Customization.MaxCacheSize.GetDescription()));

                if (cacheSizeProduct != null)
                {
                    return int.Parse(cacheSizeProduct.Value<string>().Substring(Customization.MaxCacheSize.GetDescription().Length));
                }
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error("GetMaxCacheSize", e);
            }
            return -1;
        }

        /// <summary>
        /// When the claim is missing or is not a JSON array, a new empty JArray is returned so
        /// callers can iterate without a null check.
        /// </summary>
        public JArray GetProducts()
        {
            if (CanContainProducts())
            {
                return (JArray)TokenPayload[keyLicenseProducts];
            }
            return new JArray();
        }

        public bool CanContainProducts()
        {
            return TokenPayload != null && TokenPayload.ContainsKey(keyLicenseProducts) && TokenPayload[keyLicenseProducts] is JArray;
        }

        public string GetOCRKey()
        {
            // An empty-string claim is treated the same as a missing one and gives null.
            if (TokenPayload.ContainsKey(KeyOcr) && (string)TokenPayload[KeyOcr] != "")
            {
                return (string)TokenPayload[KeyOcr];
            }
            return null;
        }

        public string GetAzureExtractionKey()
        {
            if (TokenPayload.ContainsKey(keyExctractionKey) && (string)TokenPayload[keyExctractionKey] != "")
            {
                return (string)TokenPayload[keyExctractionKey];
            }

            // When there is no usable extraction key, the OCR key is used instead, which can
            // itself be null.
            return GetOCRKey();
        }

        internal string GetFeedbackUrl()
        {
            if (TokenPayload.ContainsKey(keyFeedbackUrl) && (string)TokenPayload[keyFeedbackUrl] != "")
            {
                return (string)TokenPayload[keyFeedbackUrl];
            }
            return null;
        }

        /// <summary>
        /// exp is read as seconds since the Unix epoch in UTC; for example, 86400 gives midnight
        /// one day after the epoch.
        /// </summary>
        public DateTime GetActiveUntil()
        {
            if (TokenPayload.ContainsKey(keyExpiry))
            {
                var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return date.AddSeconds((double)TokenPayload[keyExpiry]);
            }
            return new DateTime(0);
        }

        /// <summary>
        /// The version must match the expected text exactly, and GetCompany counts as present when
        /// either the company claim or the audience claim is present.
        /// </summary>
        public bool IsLicenseVersionValid(string expectedLicenseVersion)
        {
            return !string.IsNullOrEmpty(Token) &&
                    GetLicenseVersion() == expectedLicenseVersion &&
                    GetCompany() != null;
        }

        public string GetSubject()
        {
            if (TokenPayload.ContainsKey(KeySubject) && TokenPayload[KeySubject] != null)
            {
                return (string)TokenPayload[KeySubject];
            }
            return null;
        }

        internal string GetAudience()
        {
            if (TokenPayload.ContainsKey(keyAudience) && TokenPayload[keyAudience] != null)
            {
                return (string)TokenPayload[keyAudience];
            }
            return null;
        }

        public string GetCompany()
        {
            if (TokenPayload.ContainsKey(KeyCompany) && TokenPayload[KeyCompany] != null)
            {
                return (string)TokenPayload[KeyCompany];
            }
            // When there is no company claim, the audience claim stands in for it.
            return GetAudience();
        }

        /// <summary>
        /// Every trailing '/' is removed, so a value ending in "//" loses both slashes. If the
        /// claim is missing, or reading it throws, the error is logged and the fixed default
        /// endpoint is returned.
        /// </summary>
        public string GetOCREndpoint()
        {
            try
            {
                if (TokenPayload.ContainsKey(KeyOcrUrl) && TokenPayload[KeyOcrUrl] != null)
                { 
                    return ((string)TokenPayload[KeyOcrUrl]).TrimEnd('/');
                }
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error("GetOCREndpoint", e);
            }
            return "https://westeurope.api.cognitive.microsoft.com";
        }

        public string GetAzureExtractionEndpoint()
        {
            try
            {
                if (TokenPayload.ContainsKey(keyExtractionUrl) && TokenPayload[keyExtractionUrl] != null)
                {
                    return ((string)TokenPayload[keyExtractionUrl]).TrimEnd('/');
                }
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error("GetAzureExtractionEndpoint", e);
            }

            // Fallback chain: the extraction URL claim, then the OCR URL claim, then the OCR
            // method's fixed default.
            return GetOCREndpoint(); 
        }

        public OpenAIInformation GetOpenAIInformation()
        {
            try
            {
                var openAIInformation = new OpenAIInformation
                {
                    Endpoint = TokenPayload.ContainsKey(keyOpenAIEndpointUrl) ? (string)TokenPayload[keyOpenAIEndpointUrl] : null,
                    ApiKey = TokenPayload.ContainsKey(keyOpenAIApiKey) ? (string)TokenPayload[keyOpenAIApiKey] : null,
                    ModelDeploymentName = TokenPayload.ContainsKey(keyOpenAIModelDeploymentName) ? (string)TokenPayload[keyOpenAIModelDeploymentName] : null,
                    EmbeddingsModelDeploymentName = TokenPayload.ContainsKey(keyOpenAIEmbeddingsModelDeploymentName) ? (string)TokenPayload[keyOpenAIEmbeddingsModelDeploymentName] : null
                };

                // All four settings must be present, and a single missing claim makes the whole
                // result null rather than partly filled.
                if (openAIInformation.Endpoint == null || openAIInformation.ApiKey == null || openAIInformation.ModelDeploymentName == null || openAIInformation.EmbeddingsModelDeploymentName == null)
                {
                    return null;
                }

                return openAIInformation;
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error("GetOpenAIInformation", e);
            }

            return null;
        }

        public string GetPreferredDataStorageRegion()
        {
            if (TokenPayload.ContainsKey(KeyPreferredDataStorageRegion) && TokenPayload[KeyPreferredDataStorageRegion] != null)
            {
                var preferredDataStorageRegion = (string)TokenPayload[KeyPreferredDataStorageRegion];
                // The raw claim text is passed through EnumHelpers.GetDescriptionFromString for
                // PreferredDataStorageRegion, and that method's result is returned. A missing
                // claim gives an empty string.
                return preferredDataStorageRegion != null ? EnumHelpers.GetDescriptionFromString<PreferredDataStorageRegion>(preferredDataStorageRegion) : "";
            }
            return "";
        }

        public string GetSuralinkToken()
        {
            if (TokenPayload.ContainsKey(KeySuralinkApiToken) && TokenPayload[KeySuralinkApiToken] != null)
            {
                return (string)TokenPayload[KeySuralinkApiToken];
            }
            return null;
        }

        public bool EmbeddedModeDefaultOff()
        {
            // True only when a product entry equals the DefaultIncludePDFsOff description exactly.
            return ContainsProduct(Customization.DefaultIncludePDFsOff.GetDescription());
        }

        public object Clone()
        {
            // A new JWTObject is built from the same token string, and the two extra information
            // properties are carried over by assignment.
            var cloned = new License(licenseJwt?.Token)
            {
                LicenseExtraInformation = LicenseExtraInformation,
                JSAddinInformation = JSAddinInformation,
            };
            return cloned;
        }

        public override bool Equals(object obj)
        {
            // Comparing exact runtime types means a subclass instance is never equal to a base
            // License, even when both have the same token.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var license = (License)obj;
            // Only the token is compared; LicenseExtraInformation and JSAddinInformation do not
            // affect equality.
            return Token == license.Token;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash matches Equals by using only Token; a null token gives 17 * 23 + 0 =
                // 391. The unchecked block stops the addition from throwing on overflow in a
                // checked build.
                return (17 * 23) + (Token?.GetHashCode() ?? 0);
            }
        }

        private string GetLicenseVersion()
        {
            if (TokenPayload.ContainsKey(keyVersion) && TokenPayload[keyVersion] != null)
            {
                return (string)TokenPayload[keyVersion];
            }
            // When the version claim is missing, this fixed text is returned, so a comparison with
            // a normal expected version such as "1.0" fails.
            return "invalid license version";
        }

        public string GetEmail()
        {
            if (TokenPayload.ContainsKey(KeyEmail) && TokenPayload[KeyEmail] != null)
            {
                return (string)TokenPayload[KeyEmail];
            }
            // Unlike most getters here, a missing email gives an empty string, not null.
            return string.Empty;
        }
    }
}
