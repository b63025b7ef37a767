using Program.Tests.QualeZoTests;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using ObreLix.Builders;
using ObreLix.Models.DataStorage;
using ObreLix.Services;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.Logging;
using ObreLix.Services.OCR;
using ObreLix.Services.Projects;
using ObreLix.Services.TransferTickmarks;
using Program.Tests.DataStorage;
using QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.Context.Detectors.Year;
using QualeZo.Metrics;
using QualeZo.Models;
using QualeZo.Models.Settings;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.Columns;
using QualeZo.Services.IsolatedStorage;
using PRIBEVIOMetricLogger = ObreLix.Metrics.PRIBEVIOMetricLogger;
using FinancialStatementsContextGraphBuilder = QualeZo.FinancialStatements.Context.ContextGraphBuilder;
using IContextGraphBuilder = QualeZo.FinancialStatements.Context.IContextGraphBuilder;

namespace Program.Tests.ObreLixStart
{
    /// <summary>
    /// The services below the licence gate, built as AppHostProvider registers them (classic graph,
    /// the program's own appsettings.json, default storage root; FeatureManagement:EnableNewIndexBuilder
    /// switches the index and context graph builders together). The window service and the views
    /// need WPF, so the steps ProjectService and VersionBuilderService take are called in the same
    /// order by the tests; the password window's answer comes from <see cref="TypedPasswords"/>.
    /// OcrProvider and the metrics API are handed in where a test reaches the stand-in server.
    /// </summary>
    internal sealed class StartChain : IDisposable
    {
        internal readonly StorageRoot Root = new StorageRoot();
        internal readonly IConfigurationRoot Configuration = new ConfigurationBuilder().AddJsonFile(AppSettingsPath()).Build();
        internal readonly TypedPasswords Passwords = new TypedPasswords();
        internal readonly DocumentStorage Documents;
        internal readonly IIndexBuilder IndexBuilder;
        internal readonly DocumentProcessingService Processing;
        internal readonly VersionServiceFactory Versions;
        internal readonly PRIBEVIOMetricLogger MetricLogger;

        internal StartChain(bool newIndexBuilder = false, IOcrProvider ocr = null, IMetricApiService metricApi = null, CancellationToken metricsToken = default)
        {
            var features = new ServiceCollection().AddSingleton<IConfiguration>(Configuration).AddFeatureManagement().Services.BuildServiceProvider().GetRequiredService<IFeatureManager>();
            var tables = new TableAnalysisService(new ColumnAnalysisService());
            Documents = new DocumentStorage(Root.Storage, new Md5FileHashProvider(), new PdfCompressor(), Bind<StorageSettings>(), NoLogger.Instance, Passwords);
            IndexBuilder = newIndexBuilder ? new IndexAndTableBuilder(tables, NoLogger.Instance, features) : new IndexBuilder(tables, NoLogger.Instance, features);
            Processing = new DocumentProcessingService(Documents, IndexBuilder, NoLogger.Instance, ocr);
            var years = Bind<YearDetectionSettings>();
            IContextGraphBuilder graphs = newIndexBuilder
                ? new ContextGraphBuilder(new NoteDetectorContext(), new YearDetector(), NoLogger.Instance)
                : new FinancialStatementsContextGraphBuilder(new NoteDetectorContext(), new YearDetector(), tables);
            // MainWindowViewModel turns metrics off while the licence is refused, which it is without a metrics API.
            MetricLogger = new PRIBEVIOMetricLogger(new MetricAggregator(metricApi, metricsToken)) { Disabled = metricApi == null };
            Versions = new VersionServiceFactory(NoLogger.Instance, Root.Storage, Bind<MathematicalAccuracySettings>(), Bind<NoteDetectionSettings>(), years,
                graphs, new InternalConsistencyContextAnalyzerProvider(), new TransferTickmarksService(years, NoLogger.Instance), MetricLogger);
        }

        /// <summary>
        /// AddVersion saves without being awaited (async void), through a temp file per version; this waits until
        /// the project's versions are on disk and no save is under way, so saves of one version never overlap.
        /// </summary>
        internal async Task<ProjectMetadata> VersionsSavedAsync(string id, int versionCount)
        {
            for (int i = 0; i < 100; i++, await Task.Delay(100))
            {
                // A metadata file being rewritten reads as no project for a moment.
                ProjectMetadata metadata = (await Root.Storage.GetProjectsMetadataAsync()).FirstOrDefault(p => p.Id == id);
                if (metadata?.VersionFileNames.Count == versionCount && !Directory.EnumerateFiles(Root.Storage.GetPathToProject(id), "*.temp").Any()
                    && (await Root.Storage.GetVersionsAsync(id, metadata.VersionFileNames)).Count == versionCount)
                {
                    return metadata;
                }
            }
            throw new TimeoutException("The versions were not saved.");
        }

        internal IOptions<T> Bind<T>() where T : class, new() => Options.Create(Configuration.GetSection(typeof(T).Name).Get<T>() ?? new T());

        private static string AppSettingsPath([CallerFilePath] string here = null) => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "../../../008_ObreLix/src/appsettings.json"));

        /// <summary>Saves started by version services (async void) may still be writing; the root is removed once they end.</summary>
        public void Dispose()
        {
            for (int attempt = 0; ; attempt++, Thread.Sleep(100))
            {
                try
                {
                    Root.Dispose();
                    return;
                }
                catch (IOException) when (attempt < 50)
                {
                }
            }
        }
    }

    internal sealed class NoLogger : ILogger
    {
        internal static readonly NoLogger Instance = new NoLogger();

        public void Log(LogEntry entry)
        {
        }
    }

    /// <summary>
    /// What the user typed into the password window, kept per path as PdfPasswordService keeps it per file.
    /// </summary>
    internal sealed class TypedPasswords : IPdfPasswordService
    {
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();

        public void CheckPasswordRequired(IEnumerable<string> documentPaths, CancellationTokenSource cancellationTokenSource)
        {
        }

        public string GetPassword(string documentPath) => passwords.GetValueOrDefault(documentPath, string.Empty);

        public void RemoveAllPasswords() => passwords.Clear();

        public void SavePassword(string documentPath, string password) => passwords[documentPath] = password;
    }

}
