using System.Linq;
using Newtonsoft.Json.Linq;
using QualeZo.Services.License.Models;

namespace QualeZo.Services.License
{
    /// <summary>
    /// A licence from the sign-in server; besides the claims of License it tells which licensing
    /// methods (user and/or company level) the token enables.
    /// </summary>
    public class UmsLicense : License, IUmsLicense
    {
        public UmsLicense(string authToken) : base(authToken)
        {
        }

        public bool UserLicensingMethodEnabled => HasLicensingMethod(LicenseContants.USER_LICENSING_METHOD_KEY);

        public bool CompanyLicensingMethodEnabled => HasLicensingMethod(LicenseContants.COMPANY_LICENSING_METHOD_KEY);

        private bool HasLicensingMethod(string method)
        {
            return TokenPayload[LicenseContants.KEY_LICENSING_METHODS] is JArray methods
                && methods.Any(m => m.Type == JTokenType.String && (string)m == method);
        }
    }
}
