/*
 * Holds the result of a company license request. It can only be built through its two factories,
 * which make a success carry a non-blank license and a failure carry an error type other than
 * None.
 */
using System;

namespace ObreLix.UMS.ApiClient.Models
{
    public class LicenseResponse : Response
    {
        public string? CompanyLicense { get; private set; }

        private LicenseResponse() { }

        public static LicenseResponse CreateSuccessResponse(string companyLicense)
        {
            // Whitespace-only values are rejected too. GetCompanyLicense only checks for null or
            // empty, so a whitespace license throws here, and its catch reports that as
            // Application.
            if (string.IsNullOrWhiteSpace(companyLicense))
            {
                throw new ArgumentException("Company license cannot be empty", nameof(companyLicense));
            }

            // ErrorType and ErrorMessage stay unset on success.
            return new LicenseResponse
            {
                IsSuccess = true,
                CompanyLicense = companyLicense,
            };
        }

        public static LicenseResponse CreateErrorResponse(ErrorType errorType, string errorMessage)
        {
            if (errorType == ErrorType.None)
            {
                throw new ArgumentException("Error type cannot be None", nameof(errorType));
            }

            return new LicenseResponse
            {
                IsSuccess = false,
                ErrorType = errorType,
                ErrorMessage = errorMessage,
            };
        }
    }
}
