namespace ObreLix.Services.DocumentComparison
{
    using QualeZo.Services;
    using ObreLix.Models.DataStorage;
    using ObreLix.Services.Logging;
    using ObreLix.Views.Controls;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The cache is a plain Dictionary filled from Task.Run, so comparisons lock it while they
    /// read and write it.
    /// </summary>
    public class DocumentComparisonService : IDocumentComparisonService
    {
        /// <summary>
        /// A document could be comparing differently multiple times.
        /// To avoid computing multiple times this cache has been created
        /// </summary>
        Dictionary<(IPribevioDocument, IPribevioDocument), VersionComparisonResults> VersionComparisonCache = new();

        // NOTE: A document could be compared multiple times and to avoid
        // computing a document compared to multiple document each time,
        // this variable will store the comparisons already computed

        private readonly IReadingOrderService readingOrderService;
        private readonly ILogger logger;

        public DocumentComparisonService( IReadingOrderService _readingOrderService, ILogger _logger)
        {
            readingOrderService = _readingOrderService;
            logger = _logger;
        }

        /// <summary>
        /// Compare a new version of a document to its previous version
        /// </summary>
        /// <param name="currentDocument">Current Document</param>
        /// <param name="previousDocument">The previous document</param>
        public void CompareDocumentsAsync(IPribevioDocument currentDocument, IPribevioDocument previousDocument, CancellationToken cancellationToken, Action<VersionComparisonResults> callback)
        {
            Task.Run(() =>
            {
                try
                {
                    var result = CompareDocuments(currentDocument, previousDocument, cancellationToken);
                    callback?.Invoke(result);
                }
                catch (OperationCanceledException ex)
                {
                    logger.Log(new LogEntry(LoggingEventType.Information, ex.Message));
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Helper method for comparing documents
        /// </summary>
        /// <param name="currentDocument"></param>
        /// <param name="previousDocument"></param>
        /// <returns></returns>
        private VersionComparisonResults CompareDocuments(IPribevioDocument currentDocument, IPribevioDocument previousDocument, CancellationToken cancellationToken)
        {
            // The key is the ordered pair (current, previous) and documents are matched by
            // reference, so a reversed pair is a different entry.
            lock (this.VersionComparisonCache)
            {
                if(this.VersionComparisonCache.TryGetValue((currentDocument, previousDocument), out var result))
                {
                    return result;
                }
            }

            // The comparison takes the previous document first, so its "old" side is the previous
            // document.
            var comparisonResult = ComparisonService.CompareDocuments(previousDocument,
                currentDocument,
                previousDocument.Indexes.StringIndex.Index.SelectMany(kvp => kvp.Value),
                currentDocument.Indexes.StringIndex.Index.SelectMany(kvp => kvp.Value),
                readingOrderService,
                cancellationToken);

            // If two concurrent runs of the same pair both miss the cache, the later one replaces the entry.
            lock (this.VersionComparisonCache)
            {
                this.VersionComparisonCache[(currentDocument, previousDocument)] = comparisonResult;
            }

            return comparisonResult;
        }

        /// <summary>
        /// Returns the position of the supplied statement in the target document
        /// </summary>
        /// <param name="currentDocument">Current Document</param>
        /// <param name="previousDocument">Data for which we want to find the position in</param>
        /// <param name="statementPoint">The statement we want to know the equivalent position in the other document</param>
        /// <returns></returns>
        public StatementPoint GetOldDocumentTarget(IPribevioDocument currentDocument, IPribevioDocument previousDocument, StatementPoint statementPoint)
        {
            // If only the reversed pair was cached, isReversed makes the lookup read the "new"
            // side of each match.
            var isReversed = !this.VersionComparisonCache.TryGetValue((currentDocument, previousDocument), out var comparisonResults);
            if (isReversed)
            {
                if (!this.VersionComparisonCache.TryGetValue((previousDocument, currentDocument), out comparisonResults))
                {
                    // Lookups never start a comparison; CompareDocumentsAsync must have finished
                    // for this pair or its reverse.
                    throw new InvalidOperationException("Documents are not compared yet");
                }
            }

            // If the statement is not present in the other version, return NULL
            if (comparisonResults.LongestCommonSubsequence is null)
            {
                return default;
            }

            // Search for the tuple closest to our statement's posistion
            var foundClosestLocation = ComparisonService.SearchClosestTupleInLcs(comparisonResults,
                new PointF((float)statementPoint.X, (float)statementPoint.Y),
                statementPoint.Page,
                isReversed
                );

            var record = foundClosestLocation.Item1;
            var movedLeft = foundClosestLocation.Item2;
            var movedTop = foundClosestLocation.Item3;

            if (record is null)
            {
                return default;
            }

            // The match's location in the other version, minus the offset returned by the search.
            // For example, a match at Left 120 with movedLeft 15 gives X = 105.
            var scaledStatementPosition = new StatementPoint
            {
                Page = isReversed ? record.NewIndexedLocation.PageNumber : record.OldIndexedLocation.PageNumber,
                X = (isReversed ? record.NewIndexedLocation.Left : record.OldIndexedLocation.Left) - movedLeft,
                Y = (isReversed ? record.NewIndexedLocation.Top : record.OldIndexedLocation.Top) - movedTop
            };

            return scaledStatementPosition;
        }
    }
}
