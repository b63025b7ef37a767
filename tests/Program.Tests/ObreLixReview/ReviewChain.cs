using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using ObreLix.Builders;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Services;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.Logging;
using ObreLix.Services.Projects;
using ObreLix.Services.TransferTickmarks;
using QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.Context.Detectors.Year;
using QualeZo.Metrics;
using QualeZo.Models;
using QualeZo.Models.Settings;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.Columns;
using ContextGraphBuilder = QualeZo.FinancialStatements.Context.ContextGraphBuilder;
using Program.Tests.QualeZoTests;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// 008's project chain below ProjectService wired as AppHostProvider registers it (appsettings.json of
    /// 008), on a temp storage root. ProjectService, VersionBuilderService, PdfPasswordService and OcrService
    /// hold an IWindowService, whose methods are constrained to WPF's Window, so they load only on Windows;
    /// the chain stands here as they call it. Metrics go to the given API service.
    /// </summary>
    internal sealed class ReviewChain : IDisposable
    {
        internal sealed class NoLog : ILogger
        {
            public void Log(LogEntry entry)
            {
            }
        }

        /// <summary>No password is stored for the plain statements here (PdfPasswordService needs WPF).</summary>
        private sealed class NoPasswords : IPdfPasswordService
        {
            public void CheckPasswordRequired(System.Collections.Generic.IEnumerable<string> documentPaths, CancellationTokenSource cancellationTokenSource)
            {
            }

            public string GetPassword(string documentPath) => string.Empty;

            public void RemoveAllPasswords()
            {
            }

            public void SavePassword(string documentPath, string password)
            {
            }
        }

        internal readonly string Root = Directory.CreateTempSubdirectory("obrelix-review-").FullName;
        internal readonly ILogger Logger = new NoLog();
        internal readonly IConfigurationRoot Configuration = new ConfigurationBuilder().AddJsonFile(AppSettings()).Build();
        internal readonly IFeatureManager Features;
        internal readonly FileStorageSettings StorageSettings = new FileStorageSettings(null, false);
        internal readonly PribevioDataStorage DataStorage;
        internal readonly DocumentStorage Documents;
        internal readonly DocumentProcessingService Processing;
        internal readonly VersionServiceFactory Versions;
        internal readonly ITickmarkStampService Stamps;
        internal readonly IMetricAggregator Metrics;
        internal readonly global::ObreLix.Metrics.PRIBEVIOMetricLogger MetricLogger;

        internal ReviewChain(IMetricApiService metricApi = null, global::ObreLix.Services.OCR.IOcrProvider ocr = null, CancellationToken metricsToken = default)
        {
            Features = new ServiceCollection().AddSingleton<IConfiguration>(Configuration).AddFeatureManagement().Services.BuildServiceProvider().GetRequiredService<IFeatureManager>();
            StorageSettings.SetRootPath(Root, true);
            DataStorage = new PribevioDataStorage(new PribevioXmlFileStorage(StorageSettings), new BinaryDataStorage(StorageSettings));
            var hashes = new Md5FileHashProvider();
            Documents = new DocumentStorage(DataStorage, hashes, new PdfCompressor(), Options(new StorageSettings()), Logger, new NoPasswords());
            var tables = new TableAnalysisService(new ColumnAnalysisService());
            Processing = new DocumentProcessingService(Documents, new IndexBuilder(tables, Logger, Features), Logger, ocr);
            Metrics = new MetricAggregator(metricApi, metricsToken);
            MetricLogger = new global::ObreLix.Metrics.PRIBEVIOMetricLogger(Metrics);
            Versions = new VersionServiceFactory(Logger, DataStorage, Section<MathematicalAccuracySettings>("MathematicalAccuracySettings"), Section<NoteDetectionSettings>("NoteDetectionSettings"),
                Section<YearDetectionSettings>("YearDetectionSettings"), new ContextGraphBuilder(new NoteDetectorContext(), new YearDetector(), tables), new InternalConsistencyContextAnalyzerProvider(),
                new TransferTickmarksService(Section<YearDetectionSettings>("YearDetectionSettings"), Logger), MetricLogger);
            Stamps = new TickmarkStampService(new ResourceService(), Logger);
        }

        /// <summary>008's appsettings.json, found from the test output upwards.</summary>
        private static string AppSettings()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "008_ObreLix/src/appsettings.json")))
            {
                folder = folder.Parent;
            }

            return Path.Combine(folder.FullName, "008_ObreLix/src/appsettings.json");
        }

        private static IOptions<T> Options<T>(T value) where T : class => Microsoft.Extensions.Options.Options.Create(value);

        private IOptions<T> Section<T>(string name) where T : class, new() => Options(Configuration.GetSection(name).Get<T>() ?? new T());

        /// <summary>
        /// New project, as ProjectService.CreateProject/InitProject and VersionBuilderService do: the project
        /// metadata, the statement imported and indexed, then the first version with its suggestions.
        /// </summary>
        internal async Task<IVersionService> CreateProjectAsync(string name, byte[] statement)
        {
            var versionService = await InitProjectAsync(name);
            var document = await AddDocumentAsync(statement, name + ".pdf");
            await versionService.TryCreateVersionAsync(document, CancellationToken.None, true, null);
            await VersionsSavedAsync();
            return versionService;
        }

        internal string ProjectId { get; private set; }

        internal async Task<IVersionService> InitProjectAsync(string name)
        {
            ProjectId = Guid.NewGuid().ToString();
            Documents.SelectProject(ProjectId);
            await DataStorage.CreateProjectAsync(new ProjectMetadata { Id = ProjectId, Name = name, Created = DateTime.Now, Updated = DateTime.Now }, new DocumentsMetadataCollection { ProjectId = ProjectId });
            return Versions.CreateVersionService(ProjectId);
        }

        /// <summary>ProjectService's save of the active version (autosave and close), then its reopening.</summary>
        internal async Task<IVersionService> SaveAndReopenAsync(IVersionService versionService)
        {
            foreach (var version in versionService.GetAllVersions())
            {
                await DataStorage.SaveVersionAsync(ProjectId, version.ToVersion());
                await DataStorage.UpdateProjectMetadata(ProjectId, version.CreatedAt.ToString("yyyyMMddTHHmmss"), true);
            }

            var metadata = (await DataStorage.GetProjectsMetadataAsync()).Single(p => p.Id == ProjectId);
            var reopened = Versions.CreateVersionService(ProjectId);
            await reopened.AddExistingVersions(metadata.VersionFileNames);
            await VersionsSavedAsync();
            return reopened;
        }

        /// <summary>
        /// VersionService.AddVersion (async void, on creating and on opening a version) writes the version
        /// file in the background, starting with its .temp file before it returns.
        /// </summary>
        private async Task VersionsSavedAsync()
        {
            string folder = DataStorage.GetPathToProject(ProjectId);
            for (int i = 0; i < 600 && (Directory.GetFiles(folder, "Version_*.xml").Length == 0 || Directory.GetFiles(folder, "*.temp").Length > 0); i++)
            {
                await Task.Delay(50);
            }
        }

        internal async Task<IPribevioDocument> AddDocumentAsync(byte[] statement, string fileName, bool runOcr = false)
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("obrelix-in-").FullName, fileName);
            File.WriteAllBytes(path, statement);
            var document = await Processing.GetOrCreateDocument(new VersionDocument { Path = path, Name = fileName }, runOcr, CancellationToken.None);
            await Processing.ProcessDocuments(new[] { document }, runOcr, CancellationToken.None);
            return document;
        }

        /// <summary>A balance sheet page: three assets and their total, for this year and the year before.</summary>
        internal static byte[] BalanceSheet(decimal cash = 100)
        {
            string Amount(decimal value) => value.ToString("#,##0", System.Globalization.CultureInfo.InvariantCulture);
            return QualeZoTestData.Pdf(new[]
            {
                (60.0, 60.0, "Balance sheet as at 31 December"),
                (330.0, 100.0, "2024"), (450.0, 100.0, "2023"),
                (60.0, 130.0, "Cash"), (330.0, 130.0, Amount(cash)), (450.0, 130.0, "1,900"),
                (60.0, 150.0, "Receivables"), (330.0, 150.0, "2,300"), (450.0, 150.0, "2,100"),
                (60.0, 170.0, "Inventory"), (330.0, 170.0, "4,500"), (450.0, 170.0, "4,000"),
                (60.0, 190.0, "Total current assets"), (330.0, 190.0, Amount(cash + 6800)), (450.0, 190.0, "8,000"),
            });
        }

        public void Dispose()
        {
            // Index files may still be written by the version service's background save.
            for (int attempt = 0; Directory.Exists(Root); attempt++)
            {
                try
                {
                    Directory.Delete(Root, true);
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
