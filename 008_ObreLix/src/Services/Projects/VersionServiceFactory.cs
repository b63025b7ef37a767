/*
 * Builds a version service for a project id. Every service it builds shares the same settings and
 * collaborators, received once by the constructor. The three algorithm option sections are merged
 * into one AlgorithmSettings at construction. Each creation logs those settings as JSON and then
 * constructs a new VersionService.
 */
using QualeZo.FinancialStatements.Context;
using QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency;
using QualeZo.Models;
using QualeZo.Models.Settings;
using ObreLix.Interfaces;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Services.Logging;
using ObreLix.Services.TransferTickmarks;
using Microsoft.Extensions.Options;
using System.Text.Json;

namespace ObreLix.Services.Projects
{
    public class VersionServiceFactory : IVersionServiceFactory
    {
        private readonly ILogger logger;
        private readonly IPribevioDataStorage pribevioDataStorage;
        private readonly IContextGraphBuilder contextGraphBuilder;
        /// <summary>
        /// Built once from the three option values and passed to every version service this factory
        /// creates.
        /// </summary>
        private readonly AlgorithmSettings algorithmSettings;
        private readonly IInternalConsistencyContextAnalyzerProvider icContextAnalyserProvider;
        private readonly ITransferTickmarksService transferTickmarksService;
        private readonly IFSSMetricLogger pribeVioMetricLogger;

        public VersionServiceFactory(ILogger logger, 
            IPribevioDataStorage pribevioDataStorage, 
            IOptions<MathematicalAccuracySettings> maSettings,
            IOptions<NoteDetectionSettings> ndSettings,
            IOptions<YearDetectionSettings> ydSettings,
            IContextGraphBuilder contextGraphBuilder,
            IInternalConsistencyContextAnalyzerProvider icContextAnalyserProvider,
            ITransferTickmarksService transferTickmarksService,
            IFSSMetricLogger pribeVioMetricLogger)
        {
            this.logger = logger;
            this.pribevioDataStorage = pribevioDataStorage;
            algorithmSettings = new AlgorithmSettings()
            {
                MathematicalAccuracySettings = maSettings.Value,
                NoteDetectionSettings = ndSettings.Value,
                YearDetectionSettings = ydSettings.Value
            };
            this.contextGraphBuilder = contextGraphBuilder;
            this.icContextAnalyserProvider = icContextAnalyserProvider;
            this.transferTickmarksService = transferTickmarksService;
            this.pribeVioMetricLogger = pribeVioMetricLogger;
        }

        /// <summary>
        /// Returns a new instance on each call; nothing is cached by project id.
        /// </summary>
        public IVersionService CreateVersionService(string projectId)
        {
            // The settings are serialized on each call, so the log shows the algorithm parameters
            // used for that project.
            string settings = JsonSerializer.Serialize(algorithmSettings);
            logger.Log(new LogEntry(LoggingEventType.Information, $"Creating version service for project id {projectId} using algorithm parameters: {settings}", null));

            return new VersionService(transferTickmarksService, pribevioDataStorage, projectId, algorithmSettings, contextGraphBuilder, icContextAnalyserProvider, logger,pribeVioMetricLogger);
        }
    }
}
