/*
 * Builds the application's generic host by turning configuration into a dependency-injection graph
 * of settings, services, view models and the main window. CreateAppHost may first register the PDF
 * library license. It then checks two algorithm setting sections and calls the Add* methods that
 * fill the service collection. Finally it builds the host with constructor checking on. Boolean
 * flags read from the configuration root pick UMS login or company licensing, and the old or new
 * index and context-graph builders. The logger, configuration root and isolated-storage object
 * given to the constructor go into the container as shared singletons.
 */
using IxdeLia.AzureDocumentIntelligence.Services;
using IxdeLia.Index.Processor;
using IxdeLia.Index.Processor.Interfaces;
using QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.Context.Detectors.Year;
using QualeZo.Metrics;
using QualeZo.Models;
using QualeZo.Models.Settings;
using QualeZo.Resources;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.Columns;
using QualeZo.Services.IsolatedStorage;
using QualeZo.Services.License;
using ObreLix.Builders;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.MainWindow.Services;
using ObreLix.MainWindow.ViewModels;
using ObreLix.Metrics;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Models.Drawing;
using ObreLix.Models.Settings;
using ObreLix.Models.Validation;
using ObreLix.Services;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.Export;
using ObreLix.Services.OCR;
using ObreLix.Services.Projects;
using ObreLix.Services.Logging;
using ObreLix.Services.TransferTickmarks;
using ObreLix.UMS;
using ObreLix.UMS.ApiClient;
using ObreLix.UMS.ApiClient.Metrics;
using ObreLix.UMS.ApiClient.UserInformationClient;
using ObreLix.UMS.License;
using ObreLix.UMS.Storage;
using ObreLix.UMS.User;
using ObreLix.UMS.ViewModels;
using ObreLix.Utils;
using ObreLix.ViewModels;
using ObreLix.ViewModels.Controls.Navigation;
using GalmeRo.Drawings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using FileService = QualeZo.Services.FileService;
using FinancialStatementsContextGraphBuilder = QualeZo.FinancialStatements.Context.ContextGraphBuilder;
using IContextGraphBuilder = QualeZo.FinancialStatements.Context.IContextGraphBuilder;
using LoggingEventType = ObreLix.Services.Logging.LoggingEventType;
using LogEntry = ObreLix.Services.Logging.LogEntry;
using ITimer = ObreLix.Utils.ITimer;

namespace ObreLix
{
    /// <summary>
    /// Keeps no state beyond the three constructor arguments. Every flag and ApiSettings property
    /// re-reads configuration when accessed, so a factory lambda sees the value at the moment it
    /// resolves, not at registration.
    /// </summary>
    public class AppHostProvider
    {
        /// <summary>
        /// Passed as the first constructor argument of every ThumbnailService the container
        /// creates.
        /// </summary>
        private const int MaxThumbnailEdge = 600;

        private readonly ILogger logger;
        private readonly IConfigurationRoot configuration;
        private readonly IIsolatedStorage isolatedStorageFile;

        public AppHostProvider(ILogger _logger, IConfigurationRoot _configuration, IIsolatedStorage _isolatedStorageFile)
        {
            logger = _logger;
            configuration = _configuration;
            isolatedStorageFile = _isolatedStorageFile;
        }

        public string PribevioFolderPath => GetPribevioFolderPath();

        /// <summary>
        /// Each read logs which environment was chosen and returns a new ApiSettings, so every
        /// factory that uses it gets its own instance.
        /// </summary>
        private ApiSettings ApiSettings => GetApiSettings(configuration);

        /// <summary>
        /// GetValue&lt;bool&gt; returns false when the key is missing, so with no setting the
        /// company-license branch is registered.
        /// </summary>
        private bool EnableUms => IsUmsEnabled(configuration);

        private bool PdfCompressionEnabled => IsPdfCompressionEnabled(configuration);
        /// <summary>
        /// Read inside the IIndexBuilder and IContextGraphBuilder factories at each resolve, so one
        /// flag switches both builder pairs together.
        /// </summary>
        private bool EnableNewIndexBuilder => IsNewIndexBuilderEnabled(configuration);

        public IHost CreateAppHost()
        {
            // The license data is added before the host is built, and only when compression is on.
            // The IPdfCompressor registration itself does not depend on this flag.
            if (PdfCompressionEnabled)
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "Pdf compression enabled"));
                RegisterBitMiracle();
            }

            return Host.CreateDefaultBuilder()
                .ConfigureServices((hostContext, services) =>
                {
                    // Registered as an instance under ILogger; the factory lambdas below fetch it
                    // with GetRequiredService<ILogger>.
                    services.AddSingleton(logger);

                    // Added after the host builder's own IConfiguration registration, so a single
                    // resolve of IConfiguration returns this root rather than the host-built
                    // configuration.
                    services.AddSingleton<IConfiguration>(configuration);

                    services.AddFeatureManagement();

                    // Runs inside ConfigureServices, which executes during Build. A validation
                    // failure is only logged here, but any other exception escapes from Build and
                    // CreateAppHost.
                    ValidateAlgorithmConfiguration(configuration, logger);

                    AddApplicationSettingDependencies(services);

                    AddServiceDependencies(services);

                    AddViewModelDependencies(services);

                    AddViewDependencies(services);
                })
                .UseDefaultServiceProvider((context, options) =>
                {
                    // With this on, Build throws at once if a registered type needs a constructor
                    // dependency that has no registration, instead of failing at first resolve.
                    options.ValidateOnBuild = true;
                })
                .Build();
        }

        private string GetPribevioFolderPath()
        {
            // The result has the form "<roaming AppData>\IxdeLia\pribevio", and it is recomputed on
            // every read of PribevioFolderPath.
            return $@"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\IxdeLia\pribevio";
        }

        /// <summary>
        /// Validates the two algorithm sections against their data-annotation attributes before the
        /// option types are registered, and turns a failure into a logged warning.
        /// </summary>
        private static void ValidateAlgorithmConfiguration(IConfigurationRoot configuration, ILogger logger)
        {
            try
            {
                // A missing section is validated as its defaults, which is what the options then bind.
                var mathSettings = configuration.GetSection("MathematicalAccuracySettings").Get<PribevioMathematicalAccuracySettings>() ?? new PribevioMathematicalAccuracySettings();
                var noteSettings = configuration.GetSection("NoteDetectionSettings").Get<PribevioNoteDetectionSettings>() ?? new PribevioNoteDetectionSettings();
                var validationResults = new System.Collections.Generic.List<ValidationResult>();

                // Passing true checks every validation attribute on each property, not only
                // Required. Both checks share one result list, but the note check runs only when
                // the math check passed, so the list is empty when it starts.
                if (!Validator.TryValidateObject(mathSettings, new ValidationContext(mathSettings), validationResults, true))
                {
                    // Only the last failure is reported, split at each period into the exception's
                    // failure list; for example "Value must be positive." becomes "Value must be
                    // positive" and an empty string.
                    throw new OptionsValidationException("MathematicalAccuracySettings", typeof(PribevioMathematicalAccuracySettings), validationResults.LastOrDefault().ErrorMessage.Split('.').ToList());
                }

                if (!Validator.TryValidateObject(noteSettings, new ValidationContext(noteSettings), validationResults, true))
                {
                    throw new OptionsValidationException("NoteDetectionSettings", typeof(PribevioNoteDetectionSettings), validationResults.LastOrDefault().ErrorMessage.Split('.').ToList());
                }
            }
            catch (Exception ex)
            {
                // Only OptionsValidationException is absorbed and logged as a warning with the
                // exception attached. Anything else is rethrown with a bare throw, which keeps the
                // original stack trace.
                if (ex is OptionsValidationException)
                {
                    configuration.GetSection("MathematicalAccuracySettings").Bind(new PribevioMathematicalAccuracySettings());
                    configuration.GetSection("NoteDetectionSettings").Bind(new PribevioNoteDetectionSettings());
                    logger.Log(new LogEntry(LoggingEventType.Warning, "Error while validating algorithm settings. Binding to defaults.", ex));
                }
                else
                {
                    throw;
                }
            }
        }

        private ApiSettings GetApiSettings(IConfigurationRoot configuration)
        {
            // When the flag is missing or false, the else branch returns the production admin and
            // UMS URLs.
            if (configuration.GetValue<bool>("FeatureManagement:EnableStagingEnvironment"))
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "Staging environment enabled"));
                return new ApiSettings
                {
                    AdminApiUrl = Urls.ApiBaseUrlStaging,
                    UmsApiUrl = Urls.StagingUmsServerBaseUrl
                };
            }
            else
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "Production environment enabled"));
                return new ApiSettings { AdminApiUrl = Urls.ApiBaseUrl, UmsApiUrl = Urls.ProductionUmsServerBaseUrl };
            }
        }

        private bool IsUmsEnabled(IConfigurationRoot configuration)
        {
            return configuration.GetValue<bool>("FeatureManagement:EnableUms");
        }

        /// <summary>
        /// Called from the FileStorageSettings factory, so the flag is read and logged once, when
        /// that singleton is first resolved.
        /// </summary>
        private bool IsLocalConfigureFileStorageEnabled()
        {
            var localConfigureFileStorageEnabled = configuration.GetValue<bool>("FeatureManagement:EnableLocalConfigureFileStorage");
            logger?.Log(new LogEntry(LoggingEventType.Information, $"ConfigureFileStorage Local temp folder feature management flag value: {localConfigureFileStorageEnabled}"));
            return localConfigureFileStorageEnabled;
        }

        private bool IsPdfCompressionEnabled(IConfigurationRoot configuration)
        {
            // This key sits in the StorageSettings section, the same section that
            // AddApplicationSettingDependencies binds to StorageSettings options, not under
            // FeatureManagement.
            return configuration.GetValue<bool>("StorageSettings:UseCompression");
        }

        private bool IsNewIndexBuilderEnabled(IConfigurationRoot configuration)
        {
            return configuration.GetValue<bool>("FeatureManagement:EnableNewIndexBuilder");
        }

        /// <summary>
        /// Called from CreateAppHost before the host is built, so the license is in place before
        /// the container creates any compressor.
        /// </summary>
        private void RegisterBitMiracle()
        {
            BitMiracle.Docotic.LicenseManager.AddLicenseData("YOUR-DOCOTIC-LICENSE-KEY", "YOUR-LICENSE-HOLDER");
        }

        private void AddViewDependencies(IServiceCollection services)
        {
            // One MainWindow instance for the host's lifetime.
            services.AddSingleton<ObreLix.MainWindow.Views.MainWindow>();
        }

        private void AddViewModelDependencies(IServiceCollection services)
        {
            // Dialog view models are transient, so each resolve starts with fresh state.
            services.AddTransient<NewVersionWindowViewModel>();
            services.AddTransient<NewProjectWindowViewModel>();
            services.AddSingleton<NavigationViewModel>();

            if (EnableUms)
            {
                // This maps ProjectListViewModel to the logout variant. The separate
                // ProjectListLogoutViewModel registration below gets its own singleton, so the two
                // resolve to different objects.
                services.AddSingleton<ProjectListViewModel, ProjectListLogoutViewModel>();
                // Built by hand so it can receive ApiSettings, which is not a container service.
                // ApiSettings is read once, when this singleton is first resolved.
                services.AddSingleton(s => new LoginWebViewViewModel(s.GetRequiredService<IAuthStorage>(), s.GetRequiredService<IWindowService>(), ApiSettings, s.GetRequiredService<ILogger>()));
                services.AddSingleton<LoginPageViewModel>();
                services.AddSingleton<StartPageLogoutViewModel>();
                services.AddSingleton<ProjectListLogoutViewModel>();
                services.AddSingleton<IUmsMainWindowNavigation, UmsMainWindowNavigation>();
                // Forwards to the IUmsMainWindowNavigation singleton, so both interfaces share one
                // navigation object.
                services.AddSingleton<IMainWindowNavigation>(s => s.GetRequiredService<IUmsMainWindowNavigation>());
                services.AddSingleton<MainWindowViewModel, MainWindowWithLoginViewModel>();

            }
            else
            {
                // Without UMS there is no login page; the plain navigation, start page and main
                // window view model are used.
                services.AddSingleton<IMainWindowNavigation, MainWindowNavigation>();
                services.AddSingleton<StartPageViewModel>();
                services.AddSingleton<ProjectListViewModel>();
                services.AddSingleton<MainWindowViewModel>();
            }
        }

        private void AddServiceDependencies(IServiceCollection services)
        {
            AddCommonServiceDependencies(services);
            // Exactly one branch runs, and each registers its own ILicenseService and
            // ILicenseCheckService. Only the UMS branch registers IAuthStorage, which the UMS view
            // models take.
            if (EnableUms)
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "UMS enabled"));
                AddUmsDependencies(services);
            }
            else
            {
                AddCompanyLicenseDependencies(services);
            }

            services.AddSingleton<IMetricAggregator, MetricAggregator>();
            services.AddSingleton<IFSSMetricLogger, ObreLix.Metrics.PRIBEVIOMetricLogger>();
            services.AddSingleton<ILicenseValidationService, LicenseValidationService>();
            services.AddSingleton<IOcrProvider, OcrProvider>();

            // Both concrete builders are registered so the IIndexBuilder factory can resolve
            // either; the flag decides on each resolve.
            services.AddTransient<ObreLix.Builders.IndexBuilder>();
            services.AddTransient<ObreLix.Builders.IndexAndTableBuilder>();
            services.AddTransient<ObreLix.Builders.IIndexBuilder>(serviceProvider =>
            {
                return EnableNewIndexBuilder
                    ? serviceProvider.GetService<ObreLix.Builders.IndexAndTableBuilder>()
                    : serviceProvider.GetService<ObreLix.Builders.IndexBuilder>();
            });

            services.AddTransient<IVersionBuilderService, VersionBuilderService>();
            services.AddTransient<IThumbnailService, ThumbnailService>(s => new ThumbnailService(MaxThumbnailEdge, s.GetRequiredService<ILogger>()));
            // The ResourceService is created directly rather than taken from the container, and
            // lives as long as this singleton.
            services.AddSingleton<ITickmarkStampService>(t => new TickmarkStampService(new ObreLix.Services.ResourceService(), t.GetRequiredService<ILogger>()));
            // ZipService reads its paths from the IFileStorageSettings singleton registered in
            // AddCommonServiceDependencies.
            services.AddTransient<IZipService, ZipService>(s => new ZipService(s.GetRequiredService<IFileStorageSettings>()));
            services.AddTransient<ISummaryDrawer, SummaryDrawer>();
            services.AddTransient<IDocumentInputValidator, DocumentInputValidator>();
            services.AddSingleton<IAzureDocumentAnalysisService, AzureDocumentAnalysisService>();
            services.AddSingleton<IObservableEventHandler, ObservableEventHandler>();
            // The bound options value, so App and the view models that take GeneralSettings read appsettings.json.
            services.AddSingleton<GeneralSettings>(s => s.GetRequiredService<IOptions<GeneralSettings>>().Value);
            services.AddSingleton<IStyleProvider, DefaultStyleProvider>();
            services.AddTransient<IDrawableFontService, DrawableFontService>();
            services.AddSingleton<PageNavigation>();
            services.AddSingleton<IReadingOrderService, ReadingOrderService>();
            services.AddSingleton<IProjectLockService, ProjectLockService>();
            services.AddSingleton<IValidationService, ValidationService>();
        }

        private void AddUmsDependencies(IServiceCollection services)
        {
            services.AddSingleton<ITokenValidator, TokenValidator>();
            services.AddSingleton<IAuthStorage, AuthStorage>();
            // The auth, metrics and user-info clients all take the IAuthStorage singleton and the
            // current ApiSettings, which picks the staging or production UMS URL.
            services.AddSingleton<IAuthClient>(s => new AuthClient(s.GetRequiredService<IAuthStorage>(), s.GetRequiredService<IHttpClientFactory>(), ApiSettings, s.GetRequiredService<ILogger>()));
            services.AddSingleton<ILicenseFileProvider, LicenseFileProvider>();
            services.AddSingleton<IUmsLicenseService, UmsLicenseService>();
            // ILicenseService forwards to the IUmsLicenseService singleton, so general and UMS
            // code share one license object. ILicenseCheckService below forwards the same way.
            services.AddSingleton<ILicenseService>(s => s.GetRequiredService<IUmsLicenseService>());
            services.AddSingleton<IUmsLicenseCheckService, UmsLicenseCheckService>();
            services.AddSingleton<ILicenseCheckService>(s => s.GetRequiredService<IUmsLicenseCheckService>());
            // Transient, so each resolve reads ApiSettings again and logs the environment choice
            // again.
            services.AddTransient<IMetricApiService, UmsMetricsApiClient>(s => new UmsMetricsApiClient(s.GetRequiredService<IAuthStorage>(), s.GetRequiredService<IHttpClientFactory>(), ApiSettings, s.GetRequiredService<ILogger>()));
            services.AddSingleton<IUserInfoClient, UserInfoClient>(s => new UserInfoClient(s.GetRequiredService<IAuthStorage>(), s.GetRequiredService<IHttpClientFactory>(), ApiSettings, s.GetRequiredService<ILogger>()));
            services.AddSingleton<IUserInformationService, UserInformationService>();
        }

        private void AddApplicationSettingDependencies(IServiceCollection services)
        {
            // Each options type is bound to the section of the same name. These are the types
            // consumers receive through IOptions, not the Pribevio types checked in
            // ValidateAlgorithmConfiguration.
            services.AddOptions<MathematicalAccuracySettings>().Bind(configuration.GetSection("MathematicalAccuracySettings"));
            services.AddOptions<NoteDetectionSettings>().Bind(configuration.GetSection("NoteDetectionSettings"));
            services.AddOptions<YearDetectionSettings>().Bind(configuration.GetSection("YearDetectionSettings"));
            services.AddOptions<AzureDocumentIntelligenceSettings>().Bind(configuration.GetSection("AzureDocumentIntelligenceSettings"));
            services.AddOptions<GeneralSettings>().Bind(configuration.GetSection("GeneralSettings"));
            services.AddOptions<SummaryDrawerSettings>().Bind(configuration.GetSection("SummaryDrawerSettings"));
            services.AddOptions<VersionCompareSettings>().Bind(configuration.GetSection("VersionCompareSettings"));
            services.AddOptions<StorageSettings>().Bind(configuration.GetSection("StorageSettings"));
            services.AddOptions<ProjectLockSettings>().Bind(configuration.GetSection("ProjectLockSettings"));
            services.AddOptions<SdkSettings>().Bind(configuration.GetSection("SdkSettings"));
        }

        private void AddCommonServiceDependencies(IServiceCollection services)
        {
            services.AddTransient<ITransferTickmarksService, TransferTickmarksService>();
            services.AddTransient<IInternalConsistencyContextAnalyzerProvider, InternalConsistencyContextAnalyzerProvider>();
            services.AddSingleton<IColumnAnalysisService, ColumnAnalysisService>();
            services.AddSingleton<ITableAnalysisService, TableAnalysisService>();
            services.AddTransient<YearDetector>();
            services.AddTransient<YearDetectorScoreBased>();
            // Reads YearDetectionSettings.Value on each resolve. It returns the score-based
            // detector when UseScoreBasedYearDetector is true, and YearDetector otherwise.
            services.AddTransient<IYearDetector>(serviceProvider =>
            {
                var settings = serviceProvider.GetService<IOptions<YearDetectionSettings>>();
                if (settings.Value.UseScoreBasedYearDetector)
                {
                    return serviceProvider.GetService<YearDetectorScoreBased>();
                }
                else
                {
                    return serviceProvider.GetService<YearDetector>();
                }
            });
            services.AddTransient<ContextGraphBuilder>();
            services.AddTransient<FinancialStatementsContextGraphBuilder>();
            // Uses the same EnableNewIndexBuilder flag as IIndexBuilder: true gives
            // ContextGraphBuilder, false gives the FinancialStatements builder.
            services.AddTransient<IContextGraphBuilder>(serviceProvider =>
            {
                return EnableNewIndexBuilder
                    ? serviceProvider.GetService<ContextGraphBuilder>()
                    : serviceProvider.GetService<FinancialStatementsContextGraphBuilder>();
            });
            services.AddSingleton<INoteDetectorContext, NoteDetectorContext>();
            // Shared by binary, XML and zip storage, which all take it through their constructors.
            // Its local-folder flag is fixed at the first resolve.
            services.AddSingleton<IFileStorageSettings, FileStorageSettings>(s => new FileStorageSettings(s.GetRequiredService<IIsolatedStorage>(), IsLocalConfigureFileStorageEnabled()));
            services.AddSingleton<IPdfEncryptionService, PdfEncryptionService>();
            services.AddSingleton<IPdfPasswordService, PdfPasswordService>();
            services.AddSingleton<IBinaryDataStorage, BinaryDataStorage>(s => new BinaryDataStorage(s.GetRequiredService<IFileStorageSettings>()));
            services.AddSingleton<IPribevioXmlFileStorage, PribevioXmlFileStorage>(s => new PribevioXmlFileStorage(s.GetRequiredService<IFileStorageSettings>()));
            services.AddSingleton<IPribevioDataStorage, PribevioDataStorage>();
            services.AddSingleton<IDocumentStorage, DocumentStorage>();
            services.AddTransient<ITimer, TimerWrapper>();
            services.AddSingleton<IVersionServiceFactory, VersionServiceFactory>();
            services.AddSingleton<IProjectService, ProjectService>();
            services.AddSingleton<IFileHashProvider, Md5FileHashProvider>();
            services.AddSingleton<IDocumentProcessingService, DocumentProcessingService>();
            services.AddSingleton<IPdfCompressor, Services.DocumentProcessing.PdfCompressor>();
            services.AddSingleton<IDocumentInputValidator, DocumentInputValidator>();
            services.AddSingleton<IWindowService, WindowService>();
            services.AddSingleton<IDrawableItemsFactory, DrawableItemsFactory>();
            // Both isolated-storage interfaces return the instance passed to the constructor, so
            // ObreLix and QualeZo code share one storage object.
            services.AddSingleton<IIsolatedStorage>(s => isolatedStorageFile);
            services.AddSingleton<QualeZo.Services.IsolatedStorage.IIsolatedStorage>(s => isolatedStorageFile);
            services.AddSingleton<IFileService, FileService>();
            // new CancellationToken() can never be canceled, so each scope gets a token that never
            // signals.
            services.AddScoped(typeof(CancellationToken), s => new CancellationToken());
            services.AddSingleton<IHttpClientFactory, IxdeLiaHttpClientFactory>();
        }

        private void AddCompanyLicenseDependencies(IServiceCollection services)
        {
            logger?.Log(new LogEntry(LoggingEventType.Information, "UMS disabled"));
            // ApiService gets only the admin URL from ApiSettings, read again at each resolve.
            services.AddTransient<IApiService, ApiService>(s => new ApiService(ApiSettings.AdminApiUrl));
            services.AddSingleton<ILicenseService, PribevioLicenseService>(s => new PribevioLicenseService("1.0", s.GetRequiredService<IApiService>(), s.GetRequiredService<IIsolatedStorage>(), s.GetRequiredService<IFileService>()));
            services.AddSingleton<IHttpClientFactory, IxdeLiaHttpClientFactory>();
            services.AddTransient<IIxdeLiaApiService, IxdeLiaApiService>();
            services.AddSingleton<ITemplateApiService, TemplateApiService>();
            services.AddSingleton<ILicenseCheckService, LicenseCheckService>();

            services.AddSingleton<IHttpClientFactory, IxdeLiaHttpClientFactory>();
            // Each IApiWrapper resolve asks the client factory for a client for the admin URL and
            // pairs it with the ILicenseService singleton.
            services.AddTransient<IApiWrapper>(provider =>
            {
                return new ApiWrapper(provider.GetRequiredService<ILicenseService>(), provider.GetRequiredService<IHttpClientFactory>().Create(ApiSettings.AdminApiUrl));

            });
            // A single resolve of IMetricApiService gets this IxdeLiaApiService. It is a separate
            // transient, not the IIxdeLiaApiService registration above.
            services.AddTransient<IMetricApiService, IxdeLiaApiService>();
        }
    }
}
