using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using ObreLix.Interfaces;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using ObreLix.ViewModels.Dialog;
using ObreLix.Views.Dialog;
using System;
using System.Threading.Tasks;

namespace ObreLix.Services
{
    /// <summary>
    /// Checks and apply license service.
    /// </summary>
    public class LicenseCheckService : ILicenseCheckService
    {
        private readonly ILicenseService licenseService;
        private readonly ILicenseValidationService licenseValidationService;
        private readonly IWindowService windowService;
        private readonly ILogger logger;


        /// <summary>
        /// Gets a value indicating whether [automation enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [automation enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool AutomationEnabled { get; private set; }
        /// <summary>
        /// Gets a value indicating whether [license valid].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [license valid]; otherwise, <c>false</c>.
        /// </value>
        public bool LicenseValid { get; private set; }
        /// <summary>
        /// Gets a value indicating whether [metrics enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [metrics enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool MetricsEnabled { get; private set; }
        /// <summary>
        /// Gets a value indicating whether [configure file location enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [configure file location enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool ConfigureFileLocationEnabled { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseCheckService"/> class.
        /// </summary>
        /// <param name="_licenseService">The license service.</param>
        /// <param name="_licenseValidationService">The license validation service.</param>
        /// <param name="_windowsService">The window service.</param>
        /// <param name="_logger">The logger.</param>

        public LicenseCheckService(ILicenseService _licenseService, ILicenseValidationService _licenseValidationService, IWindowService _windowsService, ILogger _logger)
        {
            licenseService = _licenseService;
            licenseValidationService = _licenseValidationService;
            windowService = _windowsService;
            logger = _logger;
        }

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="apiUrl">The API url.</param>
        public async Task ValidateLicense(string apiUrl)
        {
            // The whole check runs on a thread-pool thread, so each dialog is marshalled to the UI
            // thread through the application dispatcher; with no application, no dialog is shown.
            await Task.Run(async () =>
            {
                try
                {
                    await licenseService.RefreshLicenseAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A refresh failure ends the check; the feature flags keep whatever values
                    // they had before.
                    LicenseValid = false;
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                       {
                           windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.ErrorGettingLicenseMessage, true), false);
                       });
                    logger?.Log(new LogEntry(LoggingEventType.Error, ex.Message));
                    return;
                }

                // Licences whose version does not satisfy "1.0" are rejected before any feature is
                // read.
                if (!licenseService.IsLicenseVersionValid("1.0"))
                {
                    LicenseValid = false;
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                   {
                        windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.ErrorGettingLicenseMessage, true), true);
                   });
                    return;
                }

                if (!licenseValidationService.IsEnabled(Feature.FinancialStatementSuite))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.PRIBEVIONotEnabledMessage, true), true);
                    });
                    // Without the PRIBEVIO feature the licence counts as invalid and none of the
                    // feature flags are changed.
                    LicenseValid = false;
                    return;
                }

                // Disable flags are inverted: automation and metrics are on unless the licence
                // disables them, while file-location configuration is on only when granted.
                AutomationEnabled = !licenseValidationService.IsEnabled(Customization.NoPRIBEVIODocumentLevelAutomation);
                MetricsEnabled = !licenseValidationService.IsEnabled(Customization.NoMetrics);
                ConfigureFileLocationEnabled = licenseValidationService.IsEnabled(Customization.ConfigurePRIBEVIOFileLocation);
                LicenseValid = true;

                //override azure log
                if (!licenseValidationService.IsEnabled(Customization.NoCentralizedLogging))
                {
                    Log4NetConfiguratorPRIBEVIO.EnableAzureLogging(licenseService.GetCompany());
                }

            });
        }
    }
}
