/*
 * Answers licence questions from two services: whether sign-in is needed, and whether the licensed
 * version and feature are present. Customization switches count only while that base check passes.
 * Nothing is cached; each property is worked out again on every read. ValidateLicense refreshes
 * the licence, then turns on centralized logging unless the licence opts out.
 */
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using ObreLix.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.UMS.License
{
    public class UmsLicenseCheckService : IUmsLicenseCheckService, ILicenseCheckService
    {
        private readonly IUmsLicenseService licenseService;
        private readonly ILicenseValidationService licenseValidationService;

        public bool SignInRequired => licenseService.SignInRequired;

        /// <summary>
        /// Both version "1.0" and the FinancialStatementSuite feature must hold. Each of the three
        /// flags below ANDs with this result.
        /// </summary>
        public bool LicenseValid => licenseService.IsLicenseVersionValid("1.0") &&
                                    licenseValidationService.IsEnabled(Feature.FinancialStatementSuite);

        /// <summary>
        /// Automation and metrics are on by default and switched off by a customization.
        /// File-location configuration works the other way: it is off unless its customization is
        /// enabled.
        /// </summary>
        public bool AutomationEnabled => LicenseValid && !licenseValidationService.IsEnabled(Customization.NoPRIBEVIODocumentLevelAutomation);

        public bool MetricsEnabled => LicenseValid && !licenseValidationService.IsEnabled(Customization.NoMetrics);

        public bool ConfigureFileLocationEnabled => LicenseValid && licenseValidationService.IsEnabled(Customization.ConfigurePRIBEVIOFileLocation);

        public UmsLicenseCheckService(IUmsLicenseService _licenseService, ILicenseValidationService _licenseValidationService)
        {
            licenseService = _licenseService ?? throw new ArgumentNullException(nameof(_licenseService));
            licenseValidationService = _licenseValidationService ?? throw new ArgumentNullException(nameof(_licenseValidationService));
        }

        public async Task ValidateLicense(string apiUrl)
        {
            // Logging is set up only after the refresh completes. If the refresh throws, that step
            // is never reached.
            await licenseService.RefreshLicenseAsync(CancellationToken.None);
            await ConfigureAzureLogging();
        }

        private async Task ConfigureAzureLogging()
        {
            await Task.Run(() =>
            {
                // This check sits outside the try, so an exception here reaches ValidateLicense.
                // Only failures inside EnableAzureLogging are swallowed.
                bool eventLoggingInfoEnabled = !licenseValidationService.IsEnabled(Customization.NoCentralizedLogging);

                // Azure logging
                try
                {
                    if (eventLoggingInfoEnabled)
                    {
                        Log4NetConfiguratorPRIBEVIO.EnableAzureLogging(licenseService.GetCompany());
                    }
                }
                catch
                {
                }
            });
        }
    }
}
