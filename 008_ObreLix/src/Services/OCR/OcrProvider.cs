/*
 * Builds the OCR settings and service from licence data, lazily, on first use. Reading Settings or
 * Service runs SetupOcr, which turns the licence customizations into an IOcrSettings. Only when
 * those settings are enabled does it create the matching IOcrService, and both are then cached in
 * fields. Document Intelligence settings get an AzureTableRecognitionOcrService, while any other
 * settings get an OcrService. OcrType only inspects the cached settings, so it reports None until
 * Settings or Service has been read at least once.
 */
using IxdeLia.AzureDocumentIntelligence.Services;
using QualeZo.Models.Settings;
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using ObreLix.Interfaces;
using ObreLix.Models.DataStorage.Enums;
using ObreLix.Models.Settings.OCR;
using ObreLix.Services.Logging;
using Microsoft.Extensions.Options;

namespace ObreLix.Services.OCR
{
    public class OcrProvider : IOcrProvider
    {
        public IOcrSettings Settings
        {
            get
            {
                SetupOcr();
                return ocrSettings;
            }
        }

        public IOcrService Service
        {
            get
            {
                SetupOcr();
                return ocrService;
            }
        }

        private readonly ILicenseValidationService licenseValidationService;
        private readonly ILicenseService licenseService;
        private readonly IAzureDocumentAnalysisService azureService;
        private readonly IWindowService windowService;
        private readonly ILogger logger;
        private readonly IOptions<AzureDocumentIntelligenceSettings> azureDiSettings;

        IOcrSettings ocrSettings;
        IOcrService ocrService;

        public OcrType OcrType
        {
            get
            {
                // Vision and Universal settings both count as VisionApi; missing, disabled or
                // other settings give None.
                if (ocrSettings == null ||
                    !ocrSettings.Enabled)
                    return OcrType.None;

                if (ocrSettings is DocumentIntelligenceOcrSettings)
                {
                    return OcrType.DocumentIntelligence;
                }
                else if (ocrSettings is VisionOcrSettings ||
                    ocrSettings is UniversalOcrSettings)
                {
                    return OcrType.VisionApi;
                }

                return global::ObreLix.Models.DataStorage.Enums.OcrType.None;
            }
        }

        public OcrProvider(
            ILicenseValidationService _licenseValidationService,
            ILicenseService _licenseService,
            IAzureDocumentAnalysisService _azureService,
            IWindowService _windowService,
            ILogger _logger, IOptions<AzureDocumentIntelligenceSettings> _azureDiSettings)
        {
            licenseValidationService = _licenseValidationService;
            licenseService = _licenseService;
            azureService = _azureService;

            logger = _logger;
            windowService = _windowService;
            azureDiSettings = _azureDiSettings;
        }

        private void SetupOcrSettings()
        {
            // Enabled settings are kept for the life of this instance, while missing or disabled
            // ones are rebuilt from the licence on every call.
            if (ocrSettings != null && ocrSettings.Enabled)
            {
                return;
            }

            // With none of the three OCR customizations, a disabled VisionOcrSettings with empty
            // endpoint and key is stored. Its Enabled is false, so the licence is checked again on
            // the next SetupOcr.
            if (!licenseValidationService.IsEnabled(Customization.OCR) &&
                !licenseValidationService.IsEnabled(Customization.UniversalOCR) &&
                !licenseValidationService.IsEnabled(Customization.DocumentIntelligenceOCR))
            {
                ocrSettings = new VisionOcrSettings(_enabled: false, string.Empty, string.Empty, false);
                return;
            }

            // The PreviewOCR feature flag becomes the preview-version switch for Vision and
            // Universal settings; Document Intelligence settings do not take it.
            var legacyModelEnabled = licenseValidationService.IsEnabled(Feature.PreviewOCR);

            var endpoint = licenseService.GetOCREndpoint();
            var key = licenseService.GetOCRKey();
            var previewVersionEnabled = legacyModelEnabled;

            // Priority order: DocumentIntelligenceOCR wins over OCR, which wins over UniversalOCR,
            // and all three share the licence's single endpoint and key. The ! operators only
            // silence nullable warnings; a null endpoint or key is passed on as is.
            if (licenseValidationService.IsEnabled(Customization.DocumentIntelligenceOCR))
            {
                ocrSettings = new DocumentIntelligenceOcrSettings(_enabled: true, endpoint!, key!);
            }
            else if (licenseValidationService.IsEnabled(Customization.OCR))
            {
                ocrSettings = new VisionOcrSettings(_enabled: true, endpoint!, key!, previewVersionEnabled);
            }
            else if (licenseValidationService.IsEnabled(Customization.UniversalOCR))
            {
                ocrSettings = new UniversalOcrSettings(_enabled: true, endpoint!, key!, previewVersionEnabled);
            }
        }

        private void SetupOcrService()
        {
            // Once a service is built it is kept; later calls never replace it.
            if (ocrService != null)
                return;

            logger.Log(new LogEntry(LoggingEventType.Information, $"OCR Settings are: {ocrSettings?.GetType().Name}, enabled: {ocrSettings?.Enabled}"));

            if (ocrSettings is DocumentIntelligenceOcrSettings)
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "OCR client: AzureTableRecognitionOcrService"));
                this.ocrService = new AzureTableRecognitionOcrService(ocrSettings, azureService, logger, azureDiSettings);
            }
            else
            {
                this.ocrService = new OcrService(ocrSettings as IVisionOcrSettings, windowService, logger);
            }
        }

        private void SetupOcr()
        {
            // Settings and service are refreshed only while settings are missing or disabled. In
            // that state no service is created, so Service returns null while the licence has no
            // OCR.
            if (ocrSettings == null || !ocrSettings.Enabled)
            {
                SetupOcrSettings();
                if (ocrSettings != null && ocrSettings.Enabled)
                {
                    SetupOcrService();
                }
            }
        }
    }
}
