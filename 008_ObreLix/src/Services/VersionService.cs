/*
 * Keeps an in-memory list of versions for one project and mirrors additions and removals to data
 * storage. Each version pairs a current year document, and optionally a prior year document, with
 * its review item suggestions. TryCreateVersionAsync reuses the active version's suggestions when
 * the same document object is passed again; otherwise it builds context graphs and runs the
 * suggestion providers. It then hands the version to AddVersion, which finds the predecessor by
 * CreatedAt, transfers tickmarks from it and saves both versions. Whenever a version is made
 * active, its update callback is replaced so that any change sets the needs-saving flag.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements;
using QualeZo.FinancialStatements.Context;
using QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Services.Logging;
using ObreLix.Services.Suggestions;
using ObreLix.Services.TransferTickmarks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.Services
{
    public class VersionService : Interfaces.IVersionService
    {
        private readonly ILogger logger;
        private readonly ITransferTickmarksService transferTickmarksService;
        private readonly IContextGraphBuilder contextGraphBuilder;
        private PRIBEVIOVersion activeVersion;
        private readonly IPribevioDataStorage dataStorage;
        private readonly string projectId;
        private readonly AlgorithmSettings algorithmSettings;
        private readonly IInternalConsistencyContextAnalyzerProvider icContextAnalyserProvider;
        private readonly Interfaces.IFSSMetricLogger pribeVioMetricLogger;
        /// <summary>
        /// Held as an int so Interlocked can be used: 1 means the active version has unsaved
        /// changes and 0 means it has none.
        /// </summary>
        private int activeVersionNeedsSaving;

        public bool ActiveVersionNeedsSaving
        {
            // Comparing against 1 and writing 1 reads the field atomically without changing it. If
            // the value is 1 it is rewritten unchanged; otherwise it is left alone. The original
            // value is returned in both cases.
            get => Interlocked.CompareExchange(ref activeVersionNeedsSaving, 1, 1) == 1;
            set
            {
                if (value)
                {
                    // Only moves 0 to 1, so setting true when the flag is already 1 leaves it as
                    // is.
                    Interlocked.CompareExchange(ref activeVersionNeedsSaving, 1, 0);
                }
                else
                {
                    Interlocked.CompareExchange(ref activeVersionNeedsSaving, 0, 1);
                }
            }
        }

        /// <summary>
        /// True whenever the active version is not the newest by CreatedAt. With no versions and no
        /// active version both sides are null, so this is false. If versions exist but none has
        /// been activated, it is true.
        /// </summary>
        public bool ActiveVersionIsReadOnly => activeVersion != GetLatestVersion();

        /// <summary>
        /// Kept in insertion order. Every reader sorts by CreatedAt on each call rather than
        /// relying on list order.
        /// </summary>
        private List<PRIBEVIOVersion> Versions { get; set; }

        /// <summary>
        /// Raised by RemoveVersion after the version leaves the list but before a new active
        /// version is chosen.
        /// </summary>
        public Action<PRIBEVIOVersion> OnVersionRemoved;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataStorage">The data storage interface</param>
        /// <param name="projectId">The GUID of the project</param>
        /// <param name="algorithmSettings">The algorithm setting, set on the project.</param>
        public VersionService(
            ITransferTickmarksService transferTickmarksService,
            IPribevioDataStorage dataStorage,
            string projectId,
            AlgorithmSettings algorithmSettings,
            IContextGraphBuilder contextGraphBuilder,
            IInternalConsistencyContextAnalyzerProvider icContextAnalyserProvider,
            ILogger logger,
            Interfaces.IFSSMetricLogger pribeVioMetricLogger)
        {
            this.transferTickmarksService = transferTickmarksService;
            this.dataStorage = dataStorage;
            this.projectId = projectId;
            this.algorithmSettings = algorithmSettings;
            this.contextGraphBuilder = contextGraphBuilder;
            this.icContextAnalyserProvider = icContextAnalyserProvider;
            this.logger = logger;
            this.pribeVioMetricLogger = pribeVioMetricLogger;
            this.Versions = new List<PRIBEVIOVersion>();
        }

        /// <summary>
        /// Asynchronously creates the version with generating suggestions.
        /// </summary>
        /// <param name="document">The current year document to use.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <param name="setActive">Indicate whether the new version can set as active one.</param>
        /// <param name="priorYearDocument">The prior year document.</param>
        /// <returns>The new version.</returns>
        public async Task<PRIBEVIOVersion> TryCreateVersionAsync(IPribevioDocument document, CancellationToken cancellationToken, bool setActive = true, IPribevioDocument priorYearDocument = null)
        {
            // Both timestamps come from the clock at call start, before the suggestion work runs.
            var newVersion = new PRIBEVIOVersion(DateTime.Now, DateTime.Now);

            // Execute version generating process on new task thread.
            await Task.Run(() =>
            {
                var transferCY = true;
                var transferPY = true;
                // The == check on the interface compares references. Only the very same document
                // object counts as unchanged, and in that case the active version's review
                // collections are assigned to the new version instead of being regenerated.
                // Current year tickmarks are then not transferred.
                if (this.activeVersion != null && this.activeVersion.CurrentYearDocument == document)
                {
                    newVersion.MathematicalAccuracyReviewItemSuggestions = this.activeVersion.MathematicalAccuracyReviewItemSuggestions;
                    newVersion.InternalConsistencyReviewItemSuggestions = this.activeVersion.InternalConsistencyReviewItemSuggestions;
                    newVersion.MathematicalAccuracyReviewItems = this.activeVersion.MathematicalAccuracyReviewItems;
                    newVersion.InternalConsistencyReviewItems = this.activeVersion.InternalConsistencyReviewItems;
                    newVersion.CommentsReviewItems = this.activeVersion.CommentsReviewItems;
                    newVersion.InternalConsistencyReviewItemsReferences = this.activeVersion.InternalConsistencyReviewItemsReferences;
                    transferCY = false;
                    // Two null prior year documents also compare equal. Example: an active version
                    // with no prior year, called again with priorYearDocument null, reuses the
                    // empty prior year data and sets transferPY false.
                    if (this.activeVersion.PreviousYearDocument == priorYearDocument)
                    {
                        newVersion.PriorYearConsistencyReviewItemSuggestions = this.activeVersion.PriorYearConsistencyReviewItemSuggestions;
                        newVersion.PriorYearConsistencyReviewItems = this.activeVersion.PriorYearConsistencyReviewItems;
                        transferPY = false;
                    }
                    else if (priorYearDocument != null)
                    {
                        // The current document's graph is ensured first because
                        // AddPriorYearConsistencySuggestions reads document.ContextGraph.
                        // transferPY stays true here. If the prior year changed to null, nothing
                        // is generated and transferPY is still true.
                        document.ContextGraph = this.GetContextGraph(document);
                        this.AddPriorYearConsistencySuggestions(newVersion, document, priorYearDocument);
                    }
                }
                else
                {
                    // Reached when there is no active version or the document object differs.
                    // GetContextGraph keeps any graph the document already has.
                    document.ContextGraph = this.GetContextGraph(document);

                    // Generate and add mathematical accuracy suggestions to the version
                    var newItemSuggestions = new MathematicalAccuracySuggestionProvider(document, this.logger).GenerateSuggestions(document.ContextGraph);
                    foreach (var item in newItemSuggestions)
                    {
                        newVersion.MathematicalAccuracyReviewItemSuggestions.Add(item);
                    }

                    // Logged once after every mathematical accuracy item has been added, so the
                    // metric sees the full collection.
                    this.pribeVioMetricLogger.LogNewSuggestionsMetric(newVersion.MathematicalAccuracyReviewItemSuggestions);

                    // Generate and add internal consistency suggestions to the version
                    var internalConsistencySuggestionsProvider = new InternalConsistencySuggestionsProvider(document, this.icContextAnalyserProvider, this.logger);
                    var internalConsistencySuggestions = internalConsistencySuggestionsProvider.GenerateSuggestions(document.ContextGraph);
                    foreach (var item in internalConsistencySuggestions)
                    {
                        newVersion.InternalConsistencyReviewItemSuggestions.Add(item);
                    }

                    this.pribeVioMetricLogger.LogNewSuggestionsMetric(newVersion.InternalConsistencyReviewItemSuggestions);

                    if (priorYearDocument != null)
                    {
                        this.AddPriorYearConsistencySuggestions(newVersion, document, priorYearDocument);
                    }
                }

                // Cancellation is checked only here, after generation, so a cancelled call never
                // attaches documents or adds the version. The token passed to Task.Run only
                // prevents the task from starting.
                cancellationToken.ThrowIfCancellationRequested();
                newVersion.CurrentYearDocument = document;
                newVersion.PreviousYearDocument = priorYearDocument;
                try
                {
                    // setActive is false here so activation happens further down, after the add.
                    // AddVersion is async void, so this catch sees only exceptions raised before
                    // its first await. Save failures are logged inside AddVersion, and its saves
                    // may still be running when this code continues.
                    this.AddVersion(newVersion, setActive: false, transferCYTickmarks: transferCY, transferPYTickmarks: transferPY);
                }
                catch
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "TryCreateVersionAsync failed because current year document cannot be written."));
                    throw new InvalidOperationException("Current year document cannot be written");
                }
                if (setActive)
                {
                    this.activeVersion = newVersion;
                    if (this.activeVersion != null)
                    {
                        // Assignment rather than += means the version keeps exactly one update
                        // handler, pointing at this service.
                        this.activeVersion.OnPribevioVersionUpdated = (o) => this.ActiveVersionNeedsSaving = true;
                    }
                }
            }, cancellationToken);

            var version = newVersion.ToVersion();

            // Runs after the background task finishes. Storage exceptions here propagate to the
            // caller even though the version is already in the list.
            await this.dataStorage.UpdateProjectMetadata(this.projectId, version.DateCreated, isVersionCreation: true);

            return newVersion;
        }

        /// <summary>
        /// Returns active version
        /// </summary>
        /// <returns>Active version</returns>
        public PRIBEVIOVersion GetActiveVersion()
        {
            // The fallback to the newest version does not set activeVersion, so no update callback
            // is attached to it.
            return this.activeVersion ?? this.Versions.OrderBy(k => k.CreatedAt).LastOrDefault();
        }

        /// <summary>
        /// Returns all versions sorted by date in ascending order
        /// </summary>
        /// <returns>Versions</returns>
        public IEnumerable<PRIBEVIOVersion> GetAllVersions()
        {
            // OrderBy is a stable sort, so versions with equal CreatedAt keep their insertion
            // order.
            return this.Versions.OrderBy(k => k.CreatedAt).AsEnumerable();
        }

        /// <summary>
        /// Returns the number of versions
        /// </summary>
        /// <returns>Versions count</returns>
        public int GetVersionCount()
        {
            return this.Versions.Count;
        }

        /// <summary>
        /// Adds new version and optionally sets it as active
        /// </summary>
        /// <param name="version">Version you want to add</param>
        /// <param name="setActive">Sets version to active</param>
        public async void AddVersion(PRIBEVIOVersion version, bool setActive, bool transferCYTickmarks = true, bool transferPYTickmarks = true)
        {
            // Added before the predecessor lookup, because GetPreviousVersion returns null for
            // versions not in the list.
            this.Versions.Add(version);

            var lastVersion = this.GetPreviousVersion(version);
            // The predecessor is the version just before this one by CreatedAt, not the one added
            // last. For the earliest version it is null and no transfer or previous-version save
            // happens.
            if ((transferCYTickmarks || transferPYTickmarks)
                && lastVersion != null)
            {
                // Setup runs once, before whichever transfers follow.
                this.transferTickmarksService.Setup(lastVersion, version);

                if (transferCYTickmarks)
                {
                    this.transferTickmarksService.TransferCYAppliedTickmarksToNewVersion(lastVersion, version);
                }

                if (transferPYTickmarks)
                {
                    this.transferTickmarksService.TransferPYAppliedTickmarksToNewVersion(lastVersion, version);
                }

                // Internal consistency references are transferred whenever the predecessor has
                // any, regardless of which flags are true, as long as at least one flag is true.
                if (lastVersion.InternalConsistencyReviewItemsReferences.Any())
                {
                    this.transferTickmarksService.TransferICUpdatedReferencesToNewVersion(lastVersion, version);
                }

                try
                {
                    // The predecessor is saved before the new version. A failure is logged and the
                    // new version is still saved.
                    await this.dataStorage.SaveVersionAsync(this.projectId, lastVersion.ToVersion());
                }
                catch (Exception ex)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "AddVersion failed to save the previous version: " + ex.Message));
                }
            }

            try
            {
                await this.dataStorage.SaveVersionAsync(this.projectId, version.ToVersion());
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "AddVersion failed to save the version: " + ex.Message));
            }

            if (setActive)
            {
                this.activeVersion = version;
                if (this.activeVersion != null)
                {
                    this.activeVersion.OnPribevioVersionUpdated = (o) => this.ActiveVersionNeedsSaving = true;
                }
            }
        }

        /// <summary>
        /// Switches version to the one that was previously added
        /// </summary>
        /// <param name="versionToSwitchTo">Version you want to switch to</param>
        public void SwitchVersion(PRIBEVIOVersion versionToSwitchTo)
        {
            // Throws NullReferenceException rather than ArgumentNullException for a null argument.
            if (versionToSwitchTo == null)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "SwitchVersion failed because version to switch is null."));
                throw new NullReferenceException("versionToSwitchTo");
            }

            // Only versions already in the list can become active. Contains uses the version's
            // equality.
            if (!this.Versions.Contains(versionToSwitchTo))
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "SwitchVersion failed because version does not exist."));
                throw new InvalidOperationException("version does not exist");
            }

            this.activeVersion = versionToSwitchTo;
            if (this.activeVersion != null)
            {
                this.activeVersion.OnPribevioVersionUpdated = (o) => this.ActiveVersionNeedsSaving = true;
            }
        }

        /// <summary>
        /// Gets the version that was previously added in relation to selected one
        /// </summary>
        /// <param name="pribevioVersion">Selected version</param>
        /// <returns>Previous version</returns>
        public PRIBEVIOVersion GetPreviousVersion(PRIBEVIOVersion pribevioVersion)
        {
            if (pribevioVersion == null)
            {
                return null;
            }

            // The list is sorted on every call, so the result always reflects CreatedAt order even
            // when versions were added out of order.
            var versions = this.Versions.OrderBy(k => k.CreatedAt).ToList();

            if (!versions.Contains(pribevioVersion))
            {
                return null;
            }

            var currentIndex = versions.IndexOf(pribevioVersion);

            // Index 0 is the oldest version, which has no predecessor.
            if (currentIndex == 0)
            {
                return null;
            }

            return versions[currentIndex - 1];
        }

        /// <summary>
        /// Gets the latest version that was added.
        /// </summary>
        /// <returns>Latest version</returns>
        public PRIBEVIOVersion GetLatestVersion()
        {
            return this.Versions.OrderBy(k => k.CreatedAt).LastOrDefault();
        }

        /// <summary>
        /// Removes selected version
        /// </summary>
        /// <param name="version">Version to delete</param>
        public async void RemoveVersion(PRIBEVIOVersion version)
        {
            // Captured before removal, because the active reference would otherwise point at a
            // version no longer in the list.
            var removedVersionWasActive = version == this.activeVersion;

            // Removing a version that is not in the list does nothing here. The callback and the
            // storage calls below still run for it.
            this.Versions.Remove(version);

            this.OnVersionRemoved?.Invoke(version);

            if (removedVersionWasActive)
            {
                // The newest remaining version becomes active, or null if none remain. Its
                // non-transferred tickmarks are cleared.
                this.activeVersion = this.Versions.OrderBy(k => k.CreatedAt).LastOrDefault();
                if (this.activeVersion != null)
                {
                    this.activeVersion.OnPribevioVersionUpdated = (o) => this.ActiveVersionNeedsSaving = true;
                    this.activeVersion.NonTransferredTickmarks.Clear();
                }
            }

            try
            {
                // The storage key is the CreatedAt timestamp as four-digit year, month, day, a
                // literal T, then 24-hour hours, minutes and seconds. If this call throws, the
                // metadata update below is skipped and only the log entry records it.
                await this.dataStorage.RemoveVersionAsync(this.projectId, $"Version_{version.CreatedAt:yyyyMMddTHHmmss}");
                await this.dataStorage.UpdateProjectMetadata(this.projectId, version.CreatedAt.ToString("yyyyMMddTHHmmss"), isVersionCreation: false);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "RemoveVersion failed to update storage: " + ex.Message));
            }
        }

        public async Task AddExistingVersions(List<string> versionNames)
        {
            var storedVersions = await this.dataStorage.GetVersionsAsync(this.projectId, versionNames);
            // Versions are added newest first. This matters only for ties in CreatedAt, because
            // readers re-sort the list.
            var orderedVersions = storedVersions.OrderByDescending(d => d.DateCreated);

            foreach (var version in orderedVersions)
            {
                var pribevioDocuments = new List<IPribevioDocument>();

                var doc = await this.dataStorage.GetDocumentByIdAsync(this.projectId, version.CurrentYearDocumentGuid, version.DocumentOcrType);
                pribevioDocuments.Add(doc);

                // The prior year document is loaded only when a non-blank GUID is stored. The
                // current year document is always first in the list.
                if (!string.IsNullOrWhiteSpace(version.PriorYearDocumentGuid))
                {
                    doc = await this.dataStorage.GetDocumentByIdAsync(this.projectId, version.PriorYearDocumentGuid, version.DocumentOcrType);
                    pribevioDocuments.Add(doc);
                }

                // Sets the OCR type and context graphs on the loaded documents before the version
                // object is built from them.
                this.SetDocumentDataForVersion(pribevioDocuments, version);

                // Both flags are false, so no tickmarks or references are transferred. AddVersion
                // still writes each loaded version back to storage, and it is not awaited, so the
                // loop continues while those saves are pending.
                this.AddVersion(new PRIBEVIOVersion(version, pribevioDocuments), setActive: false, transferCYTickmarks: false, transferPYTickmarks: false);
            }
        }

        private void SetDocumentDataForVersion(List<IPribevioDocument> documents, Models.DataStorage.Version version)
        {
            foreach (IPribevioDocument item in documents)
            {
                item.OcrType = version.DocumentOcrType;
                // OcrType is set before the graph is requested. A graph is built only when the
                // document has none.
                item.ContextGraph = this.GetContextGraph(item);
            }
        }

        /// <summary>
        /// Builds the prior year document's context graph when it has none and adds the prior
        /// year consistency suggestions to the version. The current year document must already
        /// have its graph.
        /// </summary>
        private void AddPriorYearConsistencySuggestions(PRIBEVIOVersion newVersion, IPribevioDocument document, IPribevioDocument priorYearDocument)
        {
            // Reuses an existing prior year graph; a new one is built only when it is missing.
            priorYearDocument.ContextGraph = this.GetContextGraph(priorYearDocument);

            // Generate and add prior year consistency suggestions to the version
            var newPriorYearConsistencyItemSuggestions = new PriorYearConsistencySuggestionProvider(document, priorYearDocument, priorYearDocument.ContextGraph, algorithmSettings.YearDetectionSettings, logger).GenerateSuggestions(document.ContextGraph);
            foreach (var item in newPriorYearConsistencyItemSuggestions)
            {
                newVersion.PriorYearConsistencyReviewItemSuggestions.Add(item);
            }

            // Logged after all prior year items are added. When called from the reuse path, the
            // collection starts empty, so only the new items appear.
            this.pribeVioMetricLogger.LogNewSuggestionsMetric(newVersion.PriorYearConsistencyReviewItemSuggestions);
        }

        private IContextGraph GetContextGraph(IPribevioDocument document)
        {
            // The result is not stored here. Callers assign it back to the document, so each
            // document object builds its graph at most once.
            return document.ContextGraph ?? this.contextGraphBuilder.BuildGraph(document, document.DisplayName, this.algorithmSettings);
        }
    }
}
