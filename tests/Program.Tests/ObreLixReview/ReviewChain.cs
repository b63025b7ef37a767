using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Services;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.Logging;
using ObreLix.Services.OCR;
using QualeZo.Services.Api;
using Program.Tests.ObreLixStart;
using Program.Tests.QualeZoTests;
using PRIBEVIOMetricLogger = ObreLix.Metrics.PRIBEVIOMetricLogger;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// 008's project chain below ProjectService, on the services <see cref="StartChain"/> builds as
    /// AppHostProvider registers them. ProjectService, VersionBuilderService, PdfPasswordService and OcrService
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

        internal readonly StartChain Start;
        internal readonly ILogger Logger = NoLogger.Instance;
        internal readonly ITickmarkStampService Stamps = new TickmarkStampService(new ResourceService(), NoLogger.Instance);

        internal ReviewChain(IMetricApiService metricApi = null, IOcrProvider ocr = null, CancellationToken metricsToken = default)
        {
            Start = new StartChain(ocr: ocr, metricApi: metricApi, metricsToken: metricsToken);
        }

        internal string Root => Start.Root.Root;

        internal IConfigurationRoot Configuration => Start.Configuration;

        internal DocumentProcessingService Processing => Start.Processing;

        internal PRIBEVIOMetricLogger MetricLogger => Start.MetricLogger;

        /// <summary>
        /// New project, as ProjectService.CreateProject/InitProject and VersionBuilderService do: the project
        /// metadata, the statement imported and indexed, then the first version with its suggestions.
        /// </summary>
        internal async Task<IVersionService> CreateProjectAsync(string name, byte[] statement)
        {
            var versionService = await InitProjectAsync(name);
            var document = await AddDocumentAsync(statement, name + ".pdf");
            await versionService.TryCreateVersionAsync(document, CancellationToken.None, true, null);
            await Start.VersionsSavedAsync(ProjectId, 1);
            return versionService;
        }

        internal string ProjectId { get; private set; }

        internal async Task<IVersionService> InitProjectAsync(string name)
        {
            ProjectId = Guid.NewGuid().ToString();
            Start.Documents.SelectProject(ProjectId);
            await Start.Root.Storage.CreateProjectAsync(new ProjectMetadata { Id = ProjectId, Name = name, Created = DateTime.Now, Updated = DateTime.Now }, new DocumentsMetadataCollection { ProjectId = ProjectId });
            return Start.Versions.CreateVersionService(ProjectId);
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

        public void Dispose() => Start.Dispose();
    }
}
