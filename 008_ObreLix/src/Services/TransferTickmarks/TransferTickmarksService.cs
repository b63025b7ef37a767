/*
 * Carries review tickmarks, suggestions and reference links from a source version of a reviewed
 * financial statement to a newer target version by finding where each tickmarked amount now sits.
 * Setup must run first: it stores both versions and builds maps from source-version amount
 * locations to target-version locations, first from the context-graph year matcher and then by
 * near-identical rectangles on the same page. Each transfer step looks an item's location up in
 * the source amount index, translates it through these maps and rebuilds the item in the target
 * document. Items that cannot be placed are copied with NotTransferred set and kept in the source
 * version's NonTransferredTickmarks. Missing locations that can be rebuilt from a stored rectangle
 * are added to both the source index and the map while the transfer runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Models.Settings;
using QualeZo.Utils;
using ObreLix.Models;
using ObreLix.Services.Logging;
using Microsoft.Extensions.Options;

namespace ObreLix.Services.TransferTickmarks
{
    public class TransferTickmarksService : ITransferTickmarksService
    {
        /// <summary>
        /// Keys are current-year amount locations in the source version; values are where the same
        /// amount lies in the target version. Entries are filled in Setup and extended by
        /// TryRecreateMissingIndexedLocationsFromReviewItem.
        /// </summary>
        private Dictionary<IndexedLocation, IndexedLocation> cyAmountMap;
        /// <summary>
        /// Same mapping for previous-year documents; it is only built in Setup when both versions
        /// have a previous-year document with an amount index, so it can stay null.
        /// </summary>
        private Dictionary<IndexedLocation, IndexedLocation> pyAmountMap;
        private readonly ILogger logger;
        private YearDetectionSettings yearDetectionSettings;

        /// <summary>
        /// Each index property walks the chain with null propagation and yields null if the
        /// document, its indexes or the amount index is absent; they read the fields set in Setup.
        /// </summary>
        private Dictionary<decimal, List<IndexedLocation>> toVersionCyAmountIndex
        {
            get
            {
                return toVersion.CurrentYearDocument?.Indexes?.AmountIndex?.NoPartialsIndex;
            }
        }

        private Dictionary<decimal, List<IndexedLocation>> fromVersionCyAmountIndex
        {
            get
            {
                return fromVersion.CurrentYearDocument?.Indexes?.AmountIndex?.NoPartialsIndex;
            }
        }

        private Dictionary<decimal, List<IndexedLocation>> toVersionPyAmountIndex
        {
            get
            {
                return toVersion.PreviousYearDocument?.Indexes?.AmountIndex?.NoPartialsIndex;
            }
        }

        private Dictionary<decimal, List<IndexedLocation>> fromVersionPyAmountIndex
        {
            get
            {
                return fromVersion.PreviousYearDocument?.Indexes?.AmountIndex?.NoPartialsIndex;
            }
        }

        /// <summary>
        /// String index of the target's current-year document, used together with the amount index
        /// to find internal-consistency context items.
        /// </summary>
        private Dictionary<string, List<IndexedLocation>> toVersionCyStringIndex
        {
            get
            {
                return toVersion.CurrentYearDocument?.Indexes?.StringIndex?.Index;
            }
        }

        private PRIBEVIOVersion fromVersion;
        private PRIBEVIOVersion toVersion;

        public TransferTickmarksService(IOptions<YearDetectionSettings> yearDetectionSettings, ILogger logger)
        {
            this.yearDetectionSettings = yearDetectionSettings.Value;
            this.logger = logger;
        }

        /// <summary>
        /// A null version throws with the parameter name as the message; the mappings are rebuilt
        /// on every call, so calling Setup again discards earlier maps.
        /// </summary>
        public void Setup(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion)
        {
            fromVersion = sourceVersion ?? throw new NullReferenceException("sourceVersion");
            toVersion = targetVersion ?? throw new NullReferenceException("targetVersion");

            InitializeIndexedLocationMappings();
        }

        /// <summary>
        /// The collections come from the parameters, but lookups and NonTransferredTickmarks use
        /// the versions stored by Setup, so these should be the same pair. Context updates run
        /// before suggestions are transferred, so they only reach suggestions the target already
        /// holds.
        /// </summary>
        public void TransferCYAppliedTickmarksToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion)
        {
            TransferTickmarks(sourceVersion.MathematicalAccuracyReviewItems, targetVersion.MathematicalAccuracyReviewItems);
            ApplyContextItemsUpdates(sourceVersion.MathematicalAccuracyReviewItemsUpdatedContext, targetVersion);
            TransferUserSuggestions(sourceVersion.MathematicalAccuracyReviewItemSuggestions, targetVersion.MathematicalAccuracyReviewItemSuggestions);
            TransferTickmarks(sourceVersion.InternalConsistencyReviewItems, targetVersion.InternalConsistencyReviewItems);
            TransferTickmarks(sourceVersion.CommentsReviewItems, targetVersion.CommentsReviewItems);
        }

        /// <summary>
        /// Prior-year consistency tickmarks are only moved when both versions have a previous-year
        /// document.
        /// </summary>
        public void TransferPYAppliedTickmarksToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion)
        {
            if (sourceVersion.PreviousYearDocument != null && targetVersion.PreviousYearDocument != null)
            {
                TransferTickmarks(sourceVersion.PriorYearConsistencyReviewItems, targetVersion.PriorYearConsistencyReviewItems);
            }
        }

        /// <summary>
        /// Each stored reference location is matched against the target's current-year amounts by
        /// rectangle and text; matches are filed under the same key, and locations with no match
        /// are dropped.
        /// </summary>
        public void TransferICUpdatedReferencesToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion)
        {
            foreach (KeyValuePair<decimal, List<IndexedLocation>> reference in sourceVersion.InternalConsistencyReviewItemsReferences)
            {
                foreach (IndexedLocation refLocation in reference.Value)
                {
                    IndexedLocation newLocation = OverlapsExistingIndexedLocation(refLocation, targetVersion);
                    if (newLocation != null)
                    {
                        targetVersion.AddReferenceToReviewItem(reference.Key, newLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first target location whose rectangle overlaps by the 0.99 fraction and whose
        /// text is equal; with the coordinates-only flag, page and document are not compared here.
        /// </summary>
        private IndexedLocation OverlapsExistingIndexedLocation(IndexedLocation indexedLocation, PRIBEVIOVersion targetVersion)
        {
            // searching all current year amount indexes that are not part of other partial amounts.
            // the text of the overlapping location has to match as well
            var result = targetVersion.CurrentYearDocument.Indexes.AmountIndex.NoPartialsIndex.SelectMany(np => np.Value)
                .FirstOrDefault(loc => OverlapsIndexedLocation(loc, indexedLocation, 0.99, true) && loc?.Text == indexedLocation?.Text);

            if (result != null)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// A null source leaves the target untouched. Otherwise the source collection is assigned
        /// to the target, and each updated item copies its status, orientation and context items
        /// onto the first target suggestion whose target overlaps it by 0.9.
        /// </summary>
        private void ApplyContextItemsUpdates(SynchronizedCollection<ReviewItem> source, PRIBEVIOVersion targetVersion)
        {
            if (source == null)
            {
                return;
            }

            targetVersion.MathematicalAccuracyReviewItemsUpdatedContext = source;

            foreach (var item in targetVersion.MathematicalAccuracyReviewItemsUpdatedContext)
            {
                var newItem = targetVersion.MathematicalAccuracyReviewItemSuggestions.FirstOrDefault(ri => ri.Target.OverlapsSnip(item.Target, 0.9f));
                if (newItem != null)
                {
                    newItem.Status = item.Status;
                    newItem.Orientation = item.Orientation;
                    // Clearing first makes the suggestion's context items an exact copy of the
                    // updated item's list instead of a merge.
                    newItem.ContextItems.Clear();
                    foreach (var contextItem in item.ContextItems)
                    {
                        newItem.ContextItems.Add(contextItem);
                    }
                }
            }
        }

        /// <summary>
        /// Only suggestions whose original status is Inconsistent and that do not already overlap a
        /// non-transferred tickmark are considered. An exception ends the loop, is logged, and
        /// leaves the remaining suggestions unprocessed.
        /// </summary>
        private void TransferUserSuggestions(SynchronizedCollection<ReviewItemSuggestion> source, SynchronizedCollection<ReviewItemSuggestion> target)
        {
            try
            {
                foreach (var sourceSuggestion in source)
                {
                    if (sourceSuggestion.OriginalStatus == ReviewStatus.Inconsistent
                        && !fromVersion.NonTransferredTickmarks.Any(t => t.Target.OverlapsSnip(sourceSuggestion.Target, 0.9f)))
                    {
                        var sourceIndexedLocation = sourceSuggestion.FindIndexedLocation(fromVersion.CurrentYearDocument.Indexes.AmountIndex.NoPartialsIndex);

                        // A suggestion is refused when its location is unknown, unmapped, or when
                        // the target already has a suggestion overlapping it by 0.9, which keeps
                        // repeated runs from adding duplicates.
                        if (sourceIndexedLocation == null || !cyAmountMap.ContainsKey(sourceIndexedLocation) || target.Any(t => t.Target.OverlapsSnip(sourceSuggestion.Target, 0.9f)))
                        {
                            AddSuggestionAsNonTransferable(sourceSuggestion);
                        }
                        else if (sourceSuggestion.ContextItems.Any() && !ContextItemsExistInTargetVersion(sourceSuggestion))
                        {
                            AddSuggestionAsNonTransferable(sourceSuggestion);
                        }
                        else if (sourceSuggestion.ContextItems
                            .Select(ci => ci.Type == ReviewType.MathematicalAccuracy ? TryRecreateContextItem(ci) : null)
                            .Any(ci => ci == null))
                        {
                            AddSuggestionAsNonTransferable(sourceSuggestion);
                        }
                        else
                        {
                            var targetSuggestion = CreateReviewItemSuggestion(toVersion.CurrentYearDocument, cyAmountMap[sourceIndexedLocation], sourceSuggestion.Amount, sourceSuggestion.Type, sourceSuggestion.Status, sourceSuggestion.Orientation);
                            // Set after construction so the rebuilt suggestion stays eligible for
                            // later transfers, which only pick Inconsistent originals.
                            targetSuggestion.OriginalStatus = ReviewStatus.Inconsistent;
                            TransferProperties(sourceSuggestion, targetSuggestion);
                            target.Add(targetSuggestion);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, ex.Message));
            }
        }

        /// <summary>
        /// Marks the source suggestion itself and lists it among the source version's
        /// non-transferred tickmarks; it is not copied.
        /// </summary>
        private void AddSuggestionAsNonTransferable(ReviewItemSuggestion sourceSuggestion)
        {
            sourceSuggestion.NotTransferred = true;
            fromVersion.NonTransferredTickmarks.Add(sourceSuggestion);
        }

        /// <summary>
        /// Returns false at the first context item whose source location is unknown or has no
        /// target counterpart; an empty list yields true.
        /// </summary>
        private bool ContextItemsExistInTargetVersion(ReviewItemSuggestion sourceSuggestion)
        {
            foreach (var contextItem in sourceSuggestion.ContextItems)
            {
                var indexedLocation = contextItem.FindIndexedLocation(fromVersion.CurrentYearDocument.Indexes.AmountIndex.NoPartialsIndex);

                if (indexedLocation == null || !cyAmountMap.ContainsKey(indexedLocation))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each source item yields either a rebuilt item added to the target or a NotTransferred
        /// copy stored on the source version; an exception while rebuilding is logged and treated
        /// as a failed rebuild.
        /// </summary>
        private void TransferTickmarks(SynchronizedCollection<ReviewItem> source, SynchronizedCollection<ReviewItem> target)
        {
            foreach (var reviewItem in source)
            {
                ReviewItem newReviewItem = null;
                try
                {
                    newReviewItem = TryRecreateTickmarkForNewVersion(reviewItem);
                }
                catch (Exception ex)
                {
                    logger.Log(new LogEntry(LoggingEventType.Error, ex.Message));
                }

                if (newReviewItem != null)
                {
                    target.Add(newReviewItem);
                    continue;
                }

                // Prior-year consistency items keep their previous-year document as context
                // document, others the current-year one.
                var document = reviewItem.Type == ReviewType.PreviousYearConsistency ? toVersion.PreviousYearDocument : toVersion.CurrentYearDocument;
                var nonTransferableReviewItem = CopyNonTransferableReviewItem(reviewItem, toVersion.CurrentYearDocument, document);
                fromVersion.NonTransferredTickmarks.Add(nonTransferableReviewItem);
            }
        }

        /// <summary>
        /// Returns null whenever the item's amount location, or any of its context items, cannot be
        /// carried over.
        /// </summary>
        private ReviewItem TryRecreateTickmarkForNewVersion(ReviewItem previousVersionReviewItem)
        {
            var originalIndexedLocation = previousVersionReviewItem.FindIndexedLocation(fromVersion.CurrentYearDocument.Indexes.AmountIndex.NoPartialsIndex);

            if (originalIndexedLocation == null)
            {
                // A comment with no amount location is rebuilt as a 1x1 point at its old top-left
                // corner, as long as that page still exists in the target document.
                if (previousVersionReviewItem.Status == ReviewStatus.Comment && previousVersionReviewItem.PageNumber <= toVersion.CurrentYearDocument.GetNumPages())
                {
                    var commentReviewItem = CreateCommentReviewItem(
                        toVersion.CurrentYearDocument,
                        new PointF((float)previousVersionReviewItem.Target.X1, (float)previousVersionReviewItem.Target.Y1),
                        previousVersionReviewItem.PageNumber,
                        previousVersionReviewItem.Type,
                        previousVersionReviewItem.Orientation);

                    commentReviewItem.Comment = previousVersionReviewItem.Comment;
                    commentReviewItem.TargetLocation = previousVersionReviewItem.TargetLocation;

                    return commentReviewItem;
                }

                // Falls back to the item's stored rectangle; the result only counts if it was
                // entered into cyAmountMap.
                originalIndexedLocation = TryRecreateMissingIndexedLocationsFromReviewItem(previousVersionReviewItem, toVersionCyAmountIndex);
            }

            if (originalIndexedLocation == null || !cyAmountMap.ContainsKey(originalIndexedLocation))
            {
                return null;
            }

            // The rebuilt context items are only checked for null here; the new item receives its
            // context items later through TransferProperties and TransferExtraReferences.
            if (previousVersionReviewItem.ContextItems
                .Select(ci => ci.Type == ReviewType.InternalConsistency ? TryRecreateICContextItem(ci) : TryRecreateContextItem(ci))
                .Any(ci => ci == null))
            {
                return null;
            }

            var newReviewItem = CreateReviewItem(
                toVersion.CurrentYearDocument,
                cyAmountMap[originalIndexedLocation],
                previousVersionReviewItem.Amount,
                previousVersionReviewItem.Type,
                previousVersionReviewItem.Status,
                previousVersionReviewItem.Orientation);

            TransferProperties(previousVersionReviewItem, newReviewItem);

            return newReviewItem;
        }

        /// <summary>
        /// Builds a source location from the stored rectangle and looks for the same amount at an
        /// overlapping spot on the same page of the target. On a match the location is added to the
        /// source index and cyAmountMap so later lookups find it; without a match the unmapped
        /// location is returned.
        /// </summary>
        private IndexedLocation TryRecreateMissingIndexedLocationsFromReviewItem(ReviewItem reviewItem, Dictionary<decimal, List<IndexedLocation>> indexes)
        {
            IndexedLocation indexedLocation = new IndexedLocation(fromVersion.CurrentYearDocument, reviewItem.PageNumber,
                (float)reviewItem.TargetLocation.Left, (float)reviewItem.TargetLocation.Top,
                (float)reviewItem.TargetLocation.Width, (float)reviewItem.TargetLocation.Height, IndexType.Amount);

            IndexedLocation matchingLocation = GetMatchingIndexedLocation(reviewItem.Amount, indexedLocation, indexes);

            if (matchingLocation == null)
            {
                return indexedLocation;
            }

            IndexUtils.AddIndexToIndexes(reviewItem.Amount, indexedLocation, fromVersionCyAmountIndex);
            cyAmountMap.Add(indexedLocation, matchingLocation);

            // With no previous-year target document there is nothing to match prior-year context
            // items against, so only the main location is registered.
            if (reviewItem.Type == ReviewType.PreviousYearConsistency && toVersion.PreviousYearDocument == null)
            {
                return indexedLocation;
            }

            foreach (ReviewContextItem contextItem in reviewItem.ContextItems)
            {
                IndexedLocation il = new IndexedLocation(
                    contextItem.Type == ReviewType.PreviousYearConsistency ? fromVersion.PreviousYearDocument : fromVersion.CurrentYearDocument, contextItem.PageNumber,
                    (float)contextItem.TargetLocation.Left, (float)contextItem.TargetLocation.Top,
                    (float)contextItem.TargetLocation.Width, (float)contextItem.TargetLocation.Height, IndexType.Amount);

                IndexedLocation matchingIL = GetMatchingIndexedLocation(
                    contextItem.Amount,
                    il,
                    contextItem.Type == ReviewType.PreviousYearConsistency ? toVersionPyAmountIndex : toVersionCyAmountIndex);

                if (matchingIL == null)
                {
                    continue;
                }

                // Each matched context location is indexed in the source document of its year and
                // mapped in the map for that year; unmatched ones are skipped without failing the
                // item.
                IndexUtils.AddIndexToIndexes(contextItem.Amount, il, contextItem.Type == ReviewType.PreviousYearConsistency ? fromVersionPyAmountIndex : fromVersionCyAmountIndex);

                if (contextItem.Type == ReviewType.PreviousYearConsistency)
                {
                    pyAmountMap.Add(il, matchingIL);
                }
                else
                {
                    cyAmountMap.Add(il, matchingIL);
                }
            }

            return indexedLocation;
        }

        /// <summary>
        /// Only locations listed under exactly the same amount are candidates; the first one on the
        /// same page whose rectangle overlaps by the 0.9 fraction wins. For example, an amount of
        /// 1250 seen on page 3 matches only entries under key 1250 on page 3.
        /// </summary>
        private IndexedLocation GetMatchingIndexedLocation(decimal amount, IndexedLocation location, Dictionary<decimal, List<IndexedLocation>> indexes)
        {
            indexes.TryGetValue(amount, out List<IndexedLocation> matchingLocations);

            if (matchingLocations == null)
            {
                return null;
            }

            foreach (var match in matchingLocations)
            {
                if (match.ToRectangleF().RectanglesOverlap(location.ToRectangleF(), 0.9) && (location.PageNumber == match.PageNumber))
                {
                    return match;
                }
            }

            return null;
        }

        /// <summary>
        /// A mapped location is translated to the target version. An unmapped MathematicalAccuracy
        /// item with amount 0 keeps its source location, other unmapped items fail, and a null map
        /// leaves the source location unchanged.
        /// </summary>
        private ReviewContextItem TryRecreateContextItem(ReviewContextItem contextItem)
        {
            var amountMap = ChooseAmountMapForItem(contextItem);
            var amountIndex = ChooseAmountIndexForItem(contextItem);

            var originalIndexedLocation = contextItem.FindIndexedLocation(amountIndex);

            if (amountMap != null && !amountMap.ContainsKey(originalIndexedLocation))
            {
                if (contextItem.Amount != 0 || contextItem.Type != ReviewType.MathematicalAccuracy)
                {
                    return null;
                }
            }
            else 
            {
                originalIndexedLocation = amountMap != null ? amountMap[originalIndexedLocation] : originalIndexedLocation; 
            }

            return new ReviewContextItem((ReviewSnip)ConvertToSnip(originalIndexedLocation, typeof(ReviewSnip)), contextItem.Amount, originalIndexedLocation.Document.FileName, originalIndexedLocation.Document as IDocument);
        }

        /// <summary>
        /// Internal-consistency items are looked up directly in the target's current-year amount
        /// and string indexes rather than through the maps, and carry their IndexValue instead of
        /// the amount.
        /// </summary>
        private ReviewContextItem TryRecreateICContextItem(ReviewContextItem contextItem)
        {
            var indexedLocation = contextItem.FindIndexedLocation(toVersionCyAmountIndex, toVersionCyStringIndex);

            if (indexedLocation == null)
            {
                return null;
            }

            return new ReviewContextItem((ReviewSnip)ConvertToSnip(indexedLocation, typeof(ReviewSnip)), contextItem.IndexValue, indexedLocation.Document.FileName, indexedLocation.Document as IDocument);
        }

        /// <summary>
        /// Prior-year consistency items use the previous-year map and index, all others the
        /// current-year ones.
        /// </summary>
        private Dictionary<IndexedLocation, IndexedLocation> ChooseAmountMapForItem(SingleTickmark item)
        {
            return item.Type == ReviewType.PreviousYearConsistency ? pyAmountMap : cyAmountMap;
        }

        private IDictionary<decimal, List<IndexedLocation>> ChooseAmountIndexForItem(SingleTickmark item)
        {
            return item.Type == ReviewType.PreviousYearConsistency ? fromVersion.PreviousYearDocument.Indexes.AmountIndex.NoPartialsIndex : fromVersion.CurrentYearDocument.Indexes.AmountIndex.NoPartialsIndex;
        }

        /// <summary>
        /// With either current-year amount index missing, cyAmountMap is left empty and pyAmountMap
        /// is not built at all.
        /// </summary>
        private void InitializeIndexedLocationMappings()
        {
            var newContextGraph = toVersion.CurrentYearDocument.ContextGraph;
            var oldContextGraph = fromVersion.CurrentYearDocument.ContextGraph;
            var currentYearToIndex = toVersion.CurrentYearDocument?.Indexes?.AmountIndex?.NoPartialsIndex;
            var currentYearFromIndex = fromVersion.CurrentYearDocument?.Indexes?.AmountIndex?.NoPartialsIndex;

            if (currentYearToIndex == null || currentYearFromIndex == null)
            {
                cyAmountMap = new Dictionary<IndexedLocation, IndexedLocation>();
                return;
            }

            cyAmountMap = MapVersionsContextGraphIndexedLocations(oldContextGraph, newContextGraph, currentYearFromIndex, currentYearToIndex);

            if (fromVersion.PreviousYearDocument != null && toVersion.PreviousYearDocument != null)
            {
                var newPreviousYearGraph = toVersion.PreviousYearDocument.ContextGraph;
                var oldPreviousYearGraph = fromVersion.PreviousYearDocument.ContextGraph;
                var previousYearToIndex = toVersion.PreviousYearDocument?.Indexes?.AmountIndex?.NoPartialsIndex;

                if (previousYearToIndex == null)
                {
                    return;
                }

                var previousYearFromIndex = fromVersion.PreviousYearDocument?.Indexes?.AmountIndex?.NoPartialsIndex;

                if (previousYearFromIndex == null)
                {
                    return;
                }

                pyAmountMap = MapVersionsContextGraphIndexedLocations(oldPreviousYearGraph, newPreviousYearGraph, previousYearFromIndex, previousYearToIndex);
            }
        }

        /// <summary>
        /// Matches from the context graphs come first; each source location not yet mapped is then
        /// paired with the first target location under the same amount on the same page whose
        /// rectangle overlaps by 0.99.
        /// </summary>
        private Dictionary<IndexedLocation, IndexedLocation> MapVersionsContextGraphIndexedLocations(IContextGraph oldGraph, IContextGraph newGraph, Dictionary<decimal, List<IndexedLocation>> oldDocIndex, Dictionary<decimal, List<IndexedLocation>> newDocIndex)
        {
            var map = GetMappedIndexLocationsFromPyAnalyzer(oldGraph, newGraph);

            foreach (var item in oldDocIndex)
            {
                foreach (var location in item.Value.Where(loc => !map.ContainsKey(loc)))
                {
                    newDocIndex.TryGetValue(item.Key, out List<IndexedLocation> matches);

                    IndexedLocation match = null;
                    if (matches != null)
                    {
                        match = matches.FirstOrDefault(loc => OverlapsIndexedLocation(loc, location, 0.99, true) && location.PageNumber == loc.PageNumber);
                    }
                    if (match != null)
                    {
                        map.Add(location, match);
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// The new graph is passed as the current year and the old graph as the previous year, so
        /// each correct match links an old-version location to its new-version counterpart. When
        /// one location matches several times, the first match is kept.
        /// </summary>
        private Dictionary<IndexedLocation, IndexedLocation> GetMappedIndexLocationsFromPyAnalyzer(IContextGraph oldGraph, IContextGraph newGraph)
        {
            if (oldGraph == null || newGraph == null)
            {
                return new Dictionary<IndexedLocation, IndexedLocation>();
            }

            var previousYearContextAnalyzer = new QualeZo.FinancialStatements.Context.Analyzers.PreviousYearContextAnalyzer(newGraph, oldGraph, yearDetectionSettings);
            var yearMatches = previousYearContextAnalyzer.FindAllMatches()
                .Where(match => match.Correct);

            var map = new Dictionary<IndexedLocation, IndexedLocation>();

            foreach (var match in yearMatches)
            {
                if (!map.ContainsKey(match.PreviousYearLocation))
                {
                    map.Add(match.PreviousYearLocation, match.CurrentYearLocation);
                }
            }

            return map;
        }

        /// <summary>
        /// Comment and custom text overwrite the target only when non-empty, so an empty source
        /// value leaves the target's own text in place.
        /// </summary>
        private void TransferProperties(ReviewItem sourceFinding, ReviewItem targetFinding)
        {
            if (sourceFinding == null || targetFinding == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(sourceFinding.Comment))
            {
                targetFinding.Comment = sourceFinding.Comment;
            }

            if (!string.IsNullOrEmpty(sourceFinding.CustomText))
            {
                targetFinding.CustomText = sourceFinding.CustomText;
            }

            targetFinding.Orientation = sourceFinding.Orientation;
            targetFinding.CustomTickmarkLocation = sourceFinding.CustomTickmarkLocation;
            targetFinding.TickmarkLocationOffset = new PointF(sourceFinding.TickmarkLocationOffset.X, sourceFinding.TickmarkLocationOffset.Y);
            targetFinding.OriginalSuggestion = sourceFinding.OriginalSuggestion;
            targetFinding.Index = sourceFinding.Index;
            targetFinding.Target.Angle = sourceFinding.Target.Angle;
            // Runs last because the context items copied here depend on the target's final state.
            TransferExtraReferences(sourceFinding, targetFinding);
        }

        /// <summary>
        /// Only acts when the source has more context items than the target; each source item with
        /// no counterpart in the target is rebuilt and added, and items that fail to rebuild are
        /// skipped.
        /// </summary>
        private void TransferExtraReferences(ReviewItem sourceFinding, ReviewItem targetFinding)
        {
            if (sourceFinding == null || targetFinding == null)
            {
                return;
            }

            if (sourceFinding.ContextItems.Count > targetFinding.ContextItems.Count)
            {
                foreach (var item in sourceFinding.ContextItems)
                {
                    if (FindMatchingReviewContextItem(item, targetFinding.ContextItems) == null)
                    {
                        var itemCreation = sourceFinding.Type == ReviewType.InternalConsistency ? TryRecreateICContextItem(item) : TryRecreateContextItem(item);

                        if (itemCreation != null)
                        {
                            targetFinding.AddContextItem(itemCreation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translates the old item's location through the map for its year and returns the first
        /// new item of the same type whose target overlaps that location; null when the location is
        /// unknown or unmapped.
        /// </summary>
        private ReviewContextItem FindMatchingReviewContextItem(ReviewContextItem oldItem, IEnumerable<ReviewContextItem> newItems)
        {
            var amountMap = ChooseAmountMapForItem(oldItem);
            var amountIndex = ChooseAmountIndexForItem(oldItem);

            if (amountIndex == null || amountMap == null)
            {
                return null;
            }

            var oldIndexedLocation = oldItem.FindIndexedLocation(amountIndex);

            if (oldIndexedLocation == null || !amountMap.ContainsKey(oldIndexedLocation))
            {
                return null;
            }

            var newIndexedLocation = amountMap[oldIndexedLocation];

            return newItems
                .Where(item => item.Target.OverlapsIndexedLocation(newIndexedLocation))
                .FirstOrDefault(item => item.Type == oldItem.Type);
        }

        /// <summary>
        /// Copies the whole item into the target's documents with NotTransferred set and no match
        /// information, so it can still be shown as out of date.
        /// </summary>
        private ReviewItem CopyNonTransferableReviewItem(ReviewItem item, IDocument document, IDocument contextDocument)
        {
            var outOfDateReviewItem = new ReviewItem(item, document, contextDocument, null) { NotTransferred = true };
            return outOfDateReviewItem;
        }

        private ReviewItem CreateReviewItem(IDocument document, IndexedLocation indexedLocation, decimal amount, ReviewType reviewType, ReviewStatus status, ReviewOrientation orientation = ReviewOrientation.None)
        {
            var snip = (ReviewSnip)ConvertToSnip(indexedLocation, typeof(ReviewSnip));
            var reviewItem = new ReviewItem(reviewType, amount, snip, status, null, document, null, orientation);

            return reviewItem;
        }

        /// <summary>
        /// The snip is a 1x1 rectangle at the given point, and the target location is rebuilt from
        /// the snip corners with width X2 − X1 and height Y2 − Y1.
        /// </summary>
        private ReviewItem CreateCommentReviewItem(IDocument document, PointF point, int page, ReviewType reviewType, ReviewOrientation orientation = ReviewOrientation.None)
        {
            var snip = (ReviewSnip)Snip.CreateSnipFromRectangle(
                    typeof(ReviewSnip),
                    new RectangleF(point, new SizeF(1, 1)),
                    document.Guid,
                    document.FileName,
                    page);

            var reviewItem = new ReviewItem(reviewType, 0.0m, snip, ReviewStatus.Comment, null, document, null, orientation);
            reviewItem.TargetLocation = new RectangleF(snip.X1, snip.Y1, snip.X2 - snip.X1, snip.Y2 - snip.Y1);

            return reviewItem;
        }

        private ReviewItemSuggestion CreateReviewItemSuggestion(IDocument document, IndexedLocation indexedLocation, decimal amount, ReviewType reviewType, ReviewStatus status, ReviewOrientation orientation = ReviewOrientation.None)
        {
            var snip = (ReviewSnip)ConvertToSnip(indexedLocation, typeof(ReviewSnip));
            var reviewItem = new ReviewItemSuggestion(reviewType, amount, snip, status, null, document, null, orientation);

            return reviewItem;
        }

        /// <summary>
        /// With coordinatesOnly the document and page checks are skipped, so callers that need a
        /// page match must compare pages themselves.
        /// </summary>
        private static bool OverlapsIndexedLocation(IndexedLocation indexedLocation, IndexedLocation other, double overlapFraction, bool coordinatesOnly = false)
        {
            if (other == null || (!coordinatesOnly && (indexedLocation.Document != other.Document || indexedLocation.PageNumber != other.PageNumber)))
            {
                return false;
            }

            return ToRectangleF(indexedLocation).RectanglesOverlap(ToRectangleF(other), overlapFraction);
        }

        /// <summary>
        /// Returns null for a null location; otherwise the snip takes the location's text, index
        /// type and top edge as its distance from top.
        /// </summary>
        private static object ConvertToSnip(IndexedLocation indexedLocation, Type type)
        {
            if (indexedLocation == null)
            {
                return null;
            }

            var snip = Snip.FromTopLeftRectangle(type, indexedLocation.Document as IDocument, indexedLocation.PageNumber, ToRectangleF(indexedLocation));
            snip.Text = indexedLocation.Text;
            snip.IndexType = indexedLocation.IndexType;
            snip.DistanceFromTop = indexedLocation.Top;

            return snip;
        }

        private static RectangleF ToRectangleF(IndexedLocation indexedLocation)
        {
            return new RectangleF(indexedLocation.Left, indexedLocation.Top, indexedLocation.Width, indexedLocation.Height);
        }
    }
}
