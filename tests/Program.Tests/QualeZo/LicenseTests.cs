using System;
using System.Linq;
using QualeZo;
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    public class LicenseTests
    {
        private static long UnixDays(int days) => DateTimeOffset.UtcNow.AddDays(days).ToUnixTimeSeconds();

        [Fact]
        public void License_ReadsTheClaimsAndExpiryOfItsToken()
        {
            string token = QualeZoTestData.Token("{\"company\":\"Acme\",\"sub\":\"u1\",\"email\":\"a@b.c\",\"version\":\"1.0\",\"exp\":"
                + UnixDays(30) + ",\"ocr\":\"k\",\"ocrurl\":\"https://127.0.0.1:5443/\",\"lic\":[\"PRIBEVIO\",\"Max Cache Size (MB): 250\",\"Multiple Fonts: Arial / Calibri/\"]}");
            var license = new License(token);

            Assert.Equal("Acme", license.GetCompany());
            Assert.Equal("u1", license.GetSubject());
            Assert.Equal("https://127.0.0.1:5443", license.GetOCREndpoint());
            Assert.Equal("k", license.GetAzureExtractionKey());
            Assert.Equal(250, license.GetMaxCacheSize());
            Assert.Equal(new[] { "Arial", "Calibri" }, license.GetOverrideFonts());
            Assert.True(license.ContainsProduct(Feature.FinancialStatementSuite.GetDescription()));
            Assert.False(license.IsLicenseExpired());
            Assert.True(license.IsLicenseReadWrite());
        }

        [Fact]
        public void License_ExpiredViewOnlyOrOtherVersion_IsNotReadWrite()
        {
            string Payload(string version, long exp, string product) =>
                QualeZoTestData.Token($"{{\"company\":\"Acme\",\"version\":\"{version}\",\"exp\":{exp},\"lic\":[\"{product}\"]}}");

            Assert.True(new License(Payload("1.0", UnixDays(-2), "PRIBEVIO")).IsLicenseExpired());
            Assert.False(new License(Payload("1.0", UnixDays(-2), "PRIBEVIO")).IsLicenseReadWrite());
            Assert.False(new License(Payload("1.0", UnixDays(5), "View Only Mode")).IsLicenseReadWrite());
            Assert.False(new License(Payload("2.0", UnixDays(5), "PRIBEVIO")).IsLicenseReadWrite());
        }

        [Fact]
        public void InvalidLicense_HasNoClaimsAndIsExpired()
        {
            License invalid = License.Invalid();

            Assert.Null(invalid.GetCompany());
            Assert.Null(invalid.GetOCRKey());
            Assert.True(invalid.IsLicenseExpired());
            Assert.False(invalid.IsLicenseReadWrite());
            Assert.Equal("https://westeurope.api.cognitive.microsoft.com", invalid.GetOCREndpoint());
        }

        [Fact]
        public void License_TokenThatIsNotAJwt_Throws()
        {
            Assert.Throws<FormatException>(() => new License("not-a-token"));
        }

        [Fact]
        public void UmsLicense_ReadsItsLicensingMethods()
        {
            var license = new UmsLicense(QualeZoTestData.Token("{\"licensingMethods\":[\"UserLevelLicensing\"]}"));

            Assert.True(license.UserLicensingMethodEnabled);
            Assert.False(license.CompanyLicensingMethodEnabled);
        }
    }
}
