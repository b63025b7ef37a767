using IxdeLia.Index.Processor.Models;
using QualeZo.Interfaces;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Models.DataStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using QualeZo.Indexes;
using QualeZo.Utils;
using Version = ObreLix.Models.DataStorage.Version;

namespace ObreLix.Models
{
    /// <summary>
    /// One review round of a statement check. Review items and suggestions are kept per review
    /// type, and every add or remove of an item goes through the methods below so listeners are
    /// told.
    /// </summary>
    public class PRIBEVIOVersion
    {
        /// <summary>
        ///     Event raised when version is updated
        /// </summary>
        public Action<object> OnPribevioVersionUpdated;

        /// <summary>
        /// Shared lock for the synchronized collections made with it, so a lock on one blocks the
        /// others built on the same root.
        /// </summary>
        private object syncRoot;

        /// <summary>
        ///     Creation timestamp
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        /// <summary>
        ///     The current year document
        /// </summary>
        public virtual IPribevioDocument CurrentYearDocument { get; set; }

        /// <summary>
        ///     The previous year document
        /// </summary>
        public IPribevioDocument PreviousYearDocument { get; set; }

        /// <summary>
        ///     Mathematical accuracy review item which have been initially located
        /// </summary>
        public SynchronizedCollection<ReviewItem> MathematicalAccuracyReviewItems { get; set; }

        /// <summary>
        ///     Mathematical accuracy review item suggestions which have been initially located
        /// </summary>
        public SynchronizedCollection<ReviewItemSuggestion> MathematicalAccuracyReviewItemSuggestions { get; set; }

        /// <summary>
        ///     Internal Consistency Mathematical accuracy review item which will be displayed
        /// </summary>
        public SynchronizedCollection<ReviewItem> MathematicalAccuracyReviewItemsUpdatedContext { get; set; }

        /// <summary>
        ///     The maximum value in the MA list found so far
        /// </summary>
        public long MAFilterValue { get; set; }

        /// <summary>
        ///     Internal Consistency review item which have been initially located
        /// </summary>
        public SynchronizedCollection<ReviewItem> InternalConsistencyReviewItems { get; set; }

        /// <summary>
        ///     Internal Consistency review item suggestions which have been initially located
        /// </summary>
        public SynchronizedCollection<ReviewItemSuggestion> InternalConsistencyReviewItemSuggestions { get; set; }

        /// <summary>
        ///     Prior Year Consistency review item which have been initially located
        /// </summary>
        public SynchronizedCollection<ReviewItem> PriorYearConsistencyReviewItems { get; set; }

        /// <summary>
        ///     Prior Year Consistency review item suggestions which have been initially located
        /// </summary>
        public SynchronizedCollection<ReviewItemSuggestion> PriorYearConsistencyReviewItemSuggestions { get; set; }

        /// <summary>
        ///     Comment review items.
        /// </summary>
        public SynchronizedCollection<ReviewItem> CommentsReviewItems { get; set; }

        /// <summary>
        ///     Not yet transferred tickmarks during previously closed client session.
        /// </summary>
        public SynchronizedCollection<ReviewItem> NonTransferredTickmarks { get; set; }

        /// <summary>
        ///     items not used in versioning.
        /// </summary>
        public Dictionary<decimal, List<IndexedLocation>> InternalConsistencyReviewItemsReferences { get; set; }


        /// <summary>
        ///     Version Id
        /// </summary>
        public Guid VersionId { get; set; }

        /// <summary>
        ///     Last modified timestamp
        /// </summary>
        public DateTime UpdatedAt { get; set; } = DateTime.Now;

        /// <summary>
        ///     Initializes a new instance of the <see cref="PRIBEVIOVersion" /> class
        /// </summary>
        public PRIBEVIOVersion(DateTime _createdAt, DateTime _updatedAt)
        {
            // Every collection is created here so that callers never meet a null list on a fresh
            // version.
            syncRoot = new object();
            InternalConsistencyReviewItems = new SynchronizedCollection<ReviewItem>(syncRoot);
            MathematicalAccuracyReviewItems = new SynchronizedCollection<ReviewItem>(syncRoot);
            PriorYearConsistencyReviewItems = new SynchronizedCollection<ReviewItem>(syncRoot);
            CommentsReviewItems = new SynchronizedCollection<ReviewItem>(syncRoot);

            InternalConsistencyReviewItemSuggestions = new SynchronizedCollection<ReviewItemSuggestion>(syncRoot);
            MathematicalAccuracyReviewItemSuggestions = new SynchronizedCollection<ReviewItemSuggestion>(syncRoot);
            PriorYearConsistencyReviewItemSuggestions = new SynchronizedCollection<ReviewItemSuggestion>(syncRoot);
            NonTransferredTickmarks = new SynchronizedCollection<ReviewItem>(syncRoot);

            InternalConsistencyReviewItemsReferences = new Dictionary<decimal, List<IndexedLocation>>();

            CreatedAt = _createdAt;
            UpdatedAt = _updatedAt;
            // A fresh version always gets a new id, even though the timestamps are supplied by the
            // caller.
            VersionId = Guid.NewGuid();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PRIBEVIOVersion" /> class from a version
        /// </summary>
        /// <param name="version">version to construct from</param>
        public PRIBEVIOVersion(Version version, List<IPribevioDocument> documents)
        {
            syncRoot = new object();
            // Dates are stored as text and parsed back here. ToVersion writes them in the
            // yyyyMMddTHHmmss form.
            CreatedAt = DateUtils.ParseDate(version.DateCreated);
            UpdatedAt = DateUtils.ParseDate(version.DateUpdated);
            MAFilterValue = version.MAFilterValue;
            // The first document is taken as the current year. A prior year document is only set
            // when a second one exists, so a single-document list leaves it null.
            CurrentYearDocument = documents.FirstOrDefault();

            if (documents.Count() > 1) PreviousYearDocument = documents.LastOrDefault();

            // An id that cannot be parsed leaves VersionId as Guid.Empty rather than throwing.
            if (Guid.TryParse(version.VersionId, out var Id)) VersionId = Id;

            // The suggestion collections must exist before AddSuggestionCollection runs, because
            // AddSuggestion writes into them.
            MathematicalAccuracyReviewItemSuggestions = new SynchronizedCollection<ReviewItemSuggestion>(syncRoot);
            InternalConsistencyReviewItemSuggestions = new SynchronizedCollection<ReviewItemSuggestion>(syncRoot);
            PriorYearConsistencyReviewItemSuggestions = new SynchronizedCollection<ReviewItemSuggestion>(syncRoot);
            var suggestions =
                MigratedDataStorage.MigrateSuggestionsFromSuggestionToReviewItemSuggestionObject(version.Suggestions,
                    CurrentYearDocument, PreviousYearDocument);
            // This runs after MAFilterValue is loaded, because the filter is only derived from
            // suggestions when the stored value is zero.
            AddSuggestionCollection(suggestions);

            var findings =
                MigratedDataStorage.MigrateTickmarksFromTickmarkToReviewItemObjects(version.Findings,
                    CurrentYearDocument, PreviousYearDocument);
            // create new empty collections
            MathematicalAccuracyReviewItems = new SynchronizedCollection<ReviewItem>(syncRoot);
            // Findings of any other type are silently dropped by AddTickmarkCollection, so
            // comments arrive through their own list.
            InternalConsistencyReviewItems = new SynchronizedCollection<ReviewItem>(syncRoot);
            PriorYearConsistencyReviewItems = new SynchronizedCollection<ReviewItem>(syncRoot);

            AddTickmarkCollection(findings);

            var comments =
                MigratedDataStorage.MigrateTickmarksFromTickmarkToReviewItemObjects(version.Comment,
                    CurrentYearDocument, PreviousYearDocument);
            // create new empty collection
            CommentsReviewItems = new SynchronizedCollection<ReviewItem>();
            // Unlike the other collections, comments and non-transferred items get their own lock
            // rather than syncRoot.
            foreach (var comment in comments) CommentsReviewItems.Add(comment);

            var nonTransferred =
                MigratedDataStorage.MigrateTickmarksFromTickmarkToReviewItemObjects(version.NotTransferred,
                    CurrentYearDocument, PreviousYearDocument);

            // create new empty collection
            NonTransferredTickmarks = new SynchronizedCollection<ReviewItem>();
            foreach (var item in nonTransferred) NonTransferredTickmarks.Add(item);

            InternalConsistencyReviewItemsReferences = new Dictionary<decimal, List<IndexedLocation>>();

            // The references dictionary stays empty unless the stored version has any references.
            if (version.InternalConsistencyReviewItemsReferences.Any())
                InternalConsistencyReviewItemsReferences =
                    MigratedDataStorage.MigrateReferencesFromIndexedItemLocationToIndexedLocationObjects(
                        CurrentYearDocument, version.InternalConsistencyReviewItemsReferences);
        }

        /// <summary>
        ///     Gets all comments from the version
        /// </summary>
        /// <returns>list of all review items with comment</returns>
        public IEnumerable<ReviewItem> GetAllComments()
        {
            // Only items with a non-empty comment are returned, taken from every review list in
            // turn. An item held in two lists appears twice.
            var comments = new List<ReviewItem>();
            comments.AddRange(MathematicalAccuracyReviewItems.Where(ri => !string.IsNullOrEmpty(ri.Comment)));
            comments.AddRange(InternalConsistencyReviewItems.Where(ri => !string.IsNullOrEmpty(ri.Comment)));
            comments.AddRange(PriorYearConsistencyReviewItems.Where(ri => !string.IsNullOrEmpty(ri.Comment)));
            comments.AddRange(CommentsReviewItems.Where(ri => !string.IsNullOrEmpty(ri.Comment)));
            return comments;
        }

        /// <summary>
        ///     Adds a review item to the PRIBEVIO version
        /// </summary>
        /// <param name="reviewItem">review item to add</param>
        public void AddReviewItem(ReviewItem reviewItem)
        {
            // Each review type keeps its own list. Adding an item that is already present returns
            // early and raises no update event.
            switch (reviewItem.Type)
            {
                case ReviewType.MathematicalAccuracy:
                    // if we already contain the item dont add it
                    if (MathematicalAccuracyReviewItems.Contains(reviewItem))
                        return;

                    MathematicalAccuracyReviewItems.Add(reviewItem);
                    break;
                case ReviewType.InternalConsistency:
                    // if we already contain the item dont add it
                    if (InternalConsistencyReviewItems.Contains(reviewItem))
                        return;

                    InternalConsistencyReviewItems.Add(reviewItem);
                    break;
                case ReviewType.PreviousYearConsistency:
                    // if we already contain the item dont add it
                    if (PriorYearConsistencyReviewItems.Contains(reviewItem))
                        return;

                    PriorYearConsistencyReviewItems.Add(reviewItem);
                    break;
                default:
                    // Items of any other type are only accepted as comments. Anything else throws.
                    if (reviewItem.Status == ReviewStatus.Comment)
                    {
                        if (!CommentsReviewItems.Contains(reviewItem))
                            CommentsReviewItems.Add(reviewItem);
                    }
                    else
                    {
                        throw new InvalidOperationException($"Unsupported review type ${reviewItem.Type}");
                    }

                    break;
            }

            // Raised only when the item was added, or when it was a comment that was already
            // present.
            OnPribevioVersionUpdated?.Invoke(reviewItem);
        }

        /// <summary>
        ///     Removes the given review item from the collection
        /// </summary>
        /// <param name="reviewItem">review item to remove</param>
        public void RemoveReviewItem(ReviewItem reviewItem)
        {
            // Removing an item that is not held is a no-op, but the update event still fires.
            switch (reviewItem.Type)
            {
                case ReviewType.MathematicalAccuracy:
                    MathematicalAccuracyReviewItems.Remove(reviewItem);
                    break;
                case ReviewType.InternalConsistency:
                    InternalConsistencyReviewItems.Remove(reviewItem);
                    break;
                case ReviewType.PreviousYearConsistency:
                    PriorYearConsistencyReviewItems.Remove(reviewItem);
                    break;
                default:
                    if (reviewItem.Status == ReviewStatus.Comment)
                        CommentsReviewItems.Remove(reviewItem);
                    else
                        throw new InvalidOperationException($"Unsupported review type ${reviewItem.Type}");
                    break;
            }

            OnPribevioVersionUpdated?.Invoke(reviewItem);
        }

        /// <summary>
        ///     Adds a suggestion to the PRIBEVIO version
        /// </summary>
        /// <param name="suggestion">review item to add</param>
        public void AddSuggestion(ReviewItemSuggestion suggestion)
        {
            // Suggestions of any other type are ignored without an error and raise no event,
            // unlike RemoveSuggestion.
            switch (suggestion.Type)
            {
                case ReviewType.MathematicalAccuracy:
                    MathematicalAccuracyReviewItemSuggestions.Add(suggestion);
                    break;
                case ReviewType.InternalConsistency:
                    InternalConsistencyReviewItemSuggestions.Add(suggestion);
                    break;
                case ReviewType.PreviousYearConsistency:
                    PriorYearConsistencyReviewItemSuggestions.Add(suggestion);
                    break;
            }
        }

        /// <summary>
        ///     Removes the given review item suggestion item from the collection
        /// </summary>
        /// <param name="reviewItemSuggestion">review item to remove</param>
        public void RemoveSuggestion(ReviewItemSuggestion reviewItemSuggestion)
        {
            switch (reviewItemSuggestion.Type)
            {
                case ReviewType.MathematicalAccuracy:
                    MathematicalAccuracyReviewItemSuggestions.Remove(reviewItemSuggestion);
                    break;
                case ReviewType.InternalConsistency:
                    InternalConsistencyReviewItemSuggestions.Remove(reviewItemSuggestion);
                    break;
                case ReviewType.PreviousYearConsistency:
                    PriorYearConsistencyReviewItemSuggestions.Remove(reviewItemSuggestion);
                    break;
                default:
                    throw new InvalidOperationException(
                        $"Unsupported review type ${reviewItemSuggestion.Type}");
            }

            OnPribevioVersionUpdated?.Invoke(reviewItemSuggestion);
        }

        /// <summary>
        ///     Gets all the document for this version
        /// </summary>
        public IEnumerable<IPribevioDocument> GetDocuments()
        {
            // Null documents are left out, so a version without a prior year yields one document.
            return new List<IPribevioDocument> { CurrentYearDocument, PreviousYearDocument }.Where(f => f != null);
        }

        /// <summary>
        ///     Adds a Suggestion to the Pribevio Version
        /// </summary>
        /// <param name="suggestions">the suggestion list to add</param>
        private void AddSuggestionCollection(List<ReviewItemSuggestion> suggestions)
        {
            // The largest mathematical accuracy exception deviation is rounded up. For example,
            // deviations of -3.2 and 1.5 give 4.
            decimal maxSuggestionDeviationOnLoad = 0;
            foreach (var suggestion in suggestions)
            {
                // Only derived when no filter value was stored, so a saved filter is never
                // overridden.
                if (MAFilterValue == 0 &&
                    suggestion.Type == ReviewType.MathematicalAccuracy &&
                    suggestion.Status == ReviewStatus.Declined)
                {
                    var currentMax = Math.Ceiling(Math.Abs(suggestion.Deviation));
                    if (currentMax > maxSuggestionDeviationOnLoad)
                        maxSuggestionDeviationOnLoad = currentMax;
                }

                AddSuggestion(suggestion);
            }


            // The text parse fails for values outside the long range, and the filter is then left
            // unchanged.
            if (MAFilterValue < maxSuggestionDeviationOnLoad &&
                long.TryParse(maxSuggestionDeviationOnLoad.ToString(), out var filter))
            {
                MAFilterValue = filter;
            }
        }

        /// <summary>
        ///     Adds a Tickmark to the Pribevio Version
        /// </summary>
        /// <param name="findings">the finding list to add</param>
        private void AddTickmarkCollection(List<ReviewItem> findings)
        {
            // Only the three review-type lists are filled. Items of other types are dropped.
            foreach (var tm in findings)
                switch (tm.Type)
                {
                    case ReviewType.MathematicalAccuracy:
                        MathematicalAccuracyReviewItems.Add(tm);
                        break;
                    case ReviewType.InternalConsistency:
                        InternalConsistencyReviewItems.Add(tm);
                        break;
                    case ReviewType.PreviousYearConsistency:
                        PriorYearConsistencyReviewItems.Add(tm);
                        break;
                }
        }

        /// <summary>
        ///     Converts this version to a version database representation
        /// </summary>
        /// <returns>version database representation</returns>
        public Version ToVersion()
        {
            // The current year document is required here, because a null one throws on its Id.
            var version = new Version
            {
                CurrentYearDocument = CurrentYearDocument,
                CurrentYearDocumentGuid = CurrentYearDocument.Id,
                DocumentOcrType = CurrentYearDocument.OcrType,
                DateCreated = CreatedAt.ToString("yyyyMMddTHHmmss"),
                DateUpdated = UpdatedAt.ToString("yyyyMMddTHHmmss"),
                VersionId = VersionId.ToString(),
                MAFilterValue = MAFilterValue
            };

            if (PreviousYearDocument != null)
            {
                version.PriorYearDocument = PreviousYearDocument;
                version.PriorYearDocumentGuid = PreviousYearDocument.Id;
            }

            // clean up any existing findings or suggestions
            version.Findings = new List<Tickmark>();
            version.Suggestions = new List<Suggestion>();
            version.NotTransferred = new List<Tickmark>();
            version.Comment = new List<Tickmark>();

            // Migrate the list of review items into a list of Tickmark items.
            version.Findings =
                MigratedDataStorage.MigrateFindingsFromReviewItemToTickmarkObject(
                    MathematicalAccuracyReviewItems.ToList());
            // Findings from all three review types are flattened into one stored list. On load
            // they are split again by their type.
            version.Findings = version.Findings.Concat(
                MigratedDataStorage.MigrateFindingsFromReviewItemToTickmarkObject(InternalConsistencyReviewItems
                    .ToList())).ToList();
            version.Findings = version.Findings.Concat(
                MigratedDataStorage.MigrateFindingsFromReviewItemToTickmarkObject(PriorYearConsistencyReviewItems
                    .ToList())).ToList();
            version.Comment = version.Comment.Concat(
                MigratedDataStorage.MigrateFindingsFromReviewItemToTickmarkObject(CommentsReviewItems
                    .ToList())).ToList();
            version.NotTransferred = version.NotTransferred.Concat(
                MigratedDataStorage.MigrateFindingsFromReviewItemToTickmarkObject(NonTransferredTickmarks
                    .ToList())).ToList();

            //Migrate the list of ReviewItemSuggestions into a list of Suggestions
            version.Suggestions = MigratedDataStorage.MigrateSuggestionsFromReviewItemSuggestionToSuggestionObject(
                MathematicalAccuracyReviewItemSuggestions.ToList());
            version.Suggestions = version.Suggestions.Concat(
                MigratedDataStorage.MigrateSuggestionsFromReviewItemSuggestionToSuggestionObject(
                    InternalConsistencyReviewItemSuggestions.ToList())).ToList();
            // The references are written only when some exist. Otherwise the property keeps
            // whatever default Version gives it.
            if (PriorYearConsistencyReviewItemSuggestions != null)
                version.Suggestions = version.Suggestions.Concat(
                    MigratedDataStorage.MigrateSuggestionsFromReviewItemSuggestionToSuggestionObject(
                        PriorYearConsistencyReviewItemSuggestions.ToList())).ToList();

            if (InternalConsistencyReviewItemsReferences.Any())
                version.InternalConsistencyReviewItemsReferences =
                    MigratedDataStorage.MigrateIcReferencesFromIndexedLocationToIcReferencesObject(
                        InternalConsistencyReviewItemsReferences);

            return version;
        }

        /// <summary>
        ///     Adds a reference value to the Internal Consistency dictionary
        /// </summary>
        public void AddReferenceToReviewItem(decimal amount, IndexedLocation indexedLocation)
        {
            // An amount already found at an overlapping place in the no-partials index is not kept
            // as an extra reference.
            if (CurrentYearDocument.Indexes.AmountIndex.NoPartialsIndex.ContainsKey(amount) &&
                CurrentYearDocument.Indexes.AmountIndex.NoPartialsIndex[amount].Any(i =>
                    i.OverlapsIndexedLocation(indexedLocation, 0.001))) return;

            if (InternalConsistencyReviewItemsReferences.ContainsKey(amount))
            {
                // A location is only added once per amount.
                if (!InternalConsistencyReviewItemsReferences[amount].Contains(indexedLocation))
                    InternalConsistencyReviewItemsReferences[amount].Add(indexedLocation);
            }
            else
            {
                InternalConsistencyReviewItemsReferences.Add(amount, new List<IndexedLocation> { indexedLocation });
            }
        }

        /// <summary>
        ///     Adds a Mathematical Accuracy Review Items to Updated Context Item Collection
        /// </summary>
        public void AddMAReviewItemToUpdatedContextItemCollection(ReviewItem reviewItem)
        {
            // Created lazily, without the shared lock. This list is never set up by either
            // constructor.
            if (MathematicalAccuracyReviewItemsUpdatedContext == null)
                MathematicalAccuracyReviewItemsUpdatedContext = new SynchronizedCollection<ReviewItem>();
            // At most one item is kept per Target. A newer item replaces the old one and is moved
            // to the end.
            var existingReviewItem = MathematicalAccuracyReviewItemsUpdatedContext.FirstOrDefault(r =>
                r.Target == reviewItem.Target);
            if (existingReviewItem == null)
            {
                MathematicalAccuracyReviewItemsUpdatedContext.Add(reviewItem);
                return;
            }

            MathematicalAccuracyReviewItemsUpdatedContext.Remove(existingReviewItem);
            MathematicalAccuracyReviewItemsUpdatedContext.Add(reviewItem);
        }
    }
}
