/*
 * Converts review data between the QualeZo in-memory model and XML-serializable DTOs (Version,
 * Suggestion, Tickmark, ReviewItemContext), and writes migrated projects to disk. The in-memory
 * model covers PRIBEVIOVersion, ReviewItem, ReviewItemSuggestion and ReviewContextItem. The
 * instance methods share the injected settings and storage. Each one resolves the project folder
 * as ProjectDataPath plus the project Guid, and creates that folder on demand. The static methods
 * are pure mappers that work in both directions. The backward direction needs the current-year
 * document and, optionally, the prior-year document, because rebuilt items and their context items
 * must be attached to a document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Models.DataStorage.Interfaces;

namespace ObreLix.Models.DataStorage
{
    public class MigratedDataStorage
    {
        /// <summary>
        /// Only read through ProjectDataPath, so a temp-folder or default-root setting decides
        /// where every migrated file lands.
        /// </summary>
        private readonly IFileStorageSettings storageSettings;
        /// <summary>
        /// Receives the per-document saves and the final metadata collection in SaveDocuments.
        /// </summary>
        private readonly IPribevioDataStorage dataStorage;

        public MigratedDataStorage(IPribevioDataStorage _dataStorage, IFileStorageSettings _storageSettings)
        {
            storageSettings = _storageSettings;
            dataStorage = _dataStorage;
        }

        /// <summary>
        /// Serializes each version to an XML file in the project directory
        /// </summary>
        /// <returns>the names of the version files</returns>
        public List<string> Serialize(List<Version> versions, Guid projectGuid)
        {
            var versionFilenames = new List<string>();
            foreach (var version in versions)
            {
                // DateCreated is the second-precision stamp from
                // MigratePRIBEVIOVersionToVersionObject, for example
                // "Version_20210305T140709.xml". Two versions created in the same second get the
                // same name. The later one then overwrites the first file, and the name appears
                // twice in the returned list.
                string versionFileName = $"Version_{version.DateCreated}.xml";
                versionFilenames.Add(versionFileName);
                // Called on every iteration. CreateDirectory is a no-op for an existing folder. An
                // empty versions list creates no folder and returns an empty list.
                var dbPath = CreateProjectDirectory(projectGuid);
                string path2 = $"{dbPath}{Path.DirectorySeparatorChar}{versionFileName}";
                SerializeObject(version, path2);

            }

            return versionFilenames;
        }

        /// <summary>
        /// The serializer is built from the static type T, not the runtime type. FileMode.Create
        /// truncates any existing file at the path.
        /// </summary>
        private void SerializeObject<T>(T model, string path)
        {

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            using (TextWriter w = new StreamWriter(fileStream))
            {
                xmlSerializer.Serialize(w, model);
            }
        }

        public void CreateMigratedProjectMetadata(ProjectMetadata projectMetadata, Guid projectGuid)
        {
            // Overwrites any earlier ProjectMetadata.xml in the same project folder.
            var projectDirectory = CreateProjectDirectory(projectGuid);
            var metadataPath = Path.Combine(projectDirectory, "ProjectMetadata.xml");

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProjectMetadata));
            using (FileStream fileStream = new FileStream(metadataPath, FileMode.Create))
            using (TextWriter w = new StreamWriter(fileStream))
            {
                xmlSerializer.Serialize(w, projectMetadata);
            }
        }
        
        /// <summary>
        /// Hands each version's current-year document, and its prior-year document when there is
        /// one, to dataStorage. For each document it also builds a metadata entry, then stores the
        /// whole collection in a single call. DocumentPath is only computed here as the project
        /// folder plus Guid plus ".pdf". This method does not write that file itself.
        /// </summary>
        public DocumentsMetadataCollection SaveDocuments(List<Version> versions, MultiIndexCollection multiIndexCollection, Guid projectGuid)
        {
            var projectDirectory = CreateProjectDirectory(projectGuid);
            List<DocumentMetadata> documents = new List<DocumentMetadata>();
            
            //Save Documents
            foreach(var version in versions)
            {
                // The "as" cast yields null for an IPribevioDocument that is not a Document, and the
                // member accesses below would then throw.
                var CyDoc = version.CurrentYearDocument as Document;
                var cyDocName = Path.Combine(projectDirectory, $"{version.CurrentYearDocument.Guid}.pdf");
                // The index comes from multiIndexCollection keyed by the document. The table list
                // is null when the document has no DocumentTables.
                dataStorage.SaveDocument(projectGuid.ToString(), CyDoc, multiIndexCollection.Get(version.CurrentYearDocument), CyDoc.DocumentTables?.Tables);
                var cyDoc = new DocumentMetadata()
                {
                    DocumentPath = cyDocName,
                    DisplayName = GetDocumentDisplayName(CyDoc.FileName, CyDoc.FilePath, CyDoc.Guid.ToString()),
                    ImportedAt = DateTime.Now,
                    OriginalDocumentHash = string.Empty,
                    Id = CyDoc.Guid.ToString(),
                    OriginalDocumentPath = CyDoc.FilePath
                };
                documents.Add(cyDoc);

                // A version without a prior-year document contributes one metadata entry. A
                // version with one contributes two, current year first.
                if (version.PriorYearDocument != null)
                {
                    var PyDoc = version.PriorYearDocument as Document;
                    var pyDocName = Path.Combine(projectDirectory, $"{version.PriorYearDocument.Guid}.pdf");
                    dataStorage.SaveDocument(projectGuid.ToString(), PyDoc, multiIndexCollection.Get(version.PriorYearDocument), PyDoc.DocumentTables?.Tables);
                    var pydoc = new DocumentMetadata()
                    {
                        DocumentPath = pyDocName,
                        DisplayName = GetDocumentDisplayName(PyDoc.FileName, PyDoc.FilePath, PyDoc.Guid.ToString()),
                        ImportedAt = DateTime.Now,
                        OriginalDocumentHash = string.Empty,
                        Id = PyDoc.Guid.ToString(),
                        OriginalDocumentPath = PyDoc.FilePath
                    };
                    documents.Add(pydoc);
                }
            }

            DocumentsMetadataCollection documentCollectionMetadata = new DocumentsMetadataCollection()
            {
                ProjectId = projectGuid.ToString(),
                DocumentsMetadata = documents
            };
            // The save runs on a pool thread and is waited on, so the metadata is written, or its
            // failure raised, before this method returns, and a caller on the UI thread does not
            // deadlock.
            Task.Run(() => dataStorage.SaveDocumentMetadataAsync(documentCollectionMetadata)).GetAwaiter().GetResult();
            // Returns the same collection instance that was saved, so callers see exactly what was
            // persisted.
            return documentCollectionMetadata;
        }

        /// <summary>
        /// Builds a serializable Version from an PRIBEVIOVersion; timestamps are formatted to the
        /// second, e.g. 2021-03-05 14:07:09 becomes "20210305T140709".
        /// </summary>
        public static Version MigratePRIBEVIOVersionToVersionObject(PRIBEVIOVersion version)
        {
            Version migratedVersion = new Version();
            migratedVersion.DateCreated = version.CreatedAt.ToString("yyyyMMddTHHmmss");
            migratedVersion.DateUpdated = version.UpdatedAt.ToString("yyyyMMddTHHmmss");
            migratedVersion.CurrentYearDocument = version.CurrentYearDocument;
            // CurrentYearDocument is required, because its Guid is read without a null check. The
            // prior-year pair is only filled when that document exists, so otherwise both
            // prior-year fields stay null.
            migratedVersion.CurrentYearDocumentGuid = version.CurrentYearDocument.Guid.ToString();
            if (version.PriorYearDocument != null)
            {
                migratedVersion.PriorYearDocument = version.PriorYearDocument;
                migratedVersion.PriorYearDocumentGuid = version.PriorYearDocument.Guid.ToString();
            }

            var reviewItemStorage = version.ReviewItemStorage;
            // Hard casts: the review-item storage must hold a GroupNode of suggestions and a List
            // of review items, otherwise an InvalidCastException is thrown.
            var suggestions = (GroupNode<ReviewItemSuggestion>)reviewItemStorage.ReviewItemSuggestions;
            var findings = (List<ReviewItem>)reviewItemStorage.ReviewItems;
            migratedVersion.Suggestions = MigrateSuggestionsFromReviewItemSuggestionToSuggestionObject(suggestions);
            migratedVersion.Findings = MigrateFindingsFromReviewItemToTickmarkObject(findings);

            // ToList copies the non-transferable items into a new list before they are mapped into
            // NotTransferred tickmarks.
            var ntFindings = reviewItemStorage.NonTransferableReviewItems.ToList();
            migratedVersion.NotTransferred = MigrateFindingsFromReviewItemToTickmarkObject(ntFindings);

            return migratedVersion;
        }

        /// <summary>
        /// Only children that are ReviewItemSuggestion are migrated, and other node types are
        /// skipped silently. Target is built from the snip's rectangle edges plus its angle.
        /// TargetLocation carries no angle. Both take PageNumber from the suggestion itself.
        /// </summary>
        public static List<Suggestion> MigrateSuggestionsFromReviewItemSuggestionToSuggestionObject(GroupNode<ReviewItemSuggestion> suggestions)
        {
            List<Suggestion> migrated = new List<Suggestion>();

            foreach (var item in suggestions.Children)
            {
                var suggestion = item as ReviewItemSuggestion;
                if (suggestion != null)
                {
                    var contexts = suggestion.ContextItems;
                    var migratedSuggestion = new Suggestion()
                    {
                        Amount = suggestion.Amount,
                        Comment = suggestion.Comment,
                        ContextItems = MigrateContextItemsToReviewItemContextObject(contexts),
                        ItemId = suggestion.Guid,
                        FileName = suggestion.FileName,
                        PageNumber = suggestion.PageNumber,
                        ReviewType = suggestion.Type,
                        Status = suggestion.Status,
                        Notes = suggestion.Notes
                    };

                    // ToRectangleF yields edge properties. For example, x 10, y 20, width 50,
                    // height 25 gives Left 10, Top 20, Right 60, Bottom 45.
                    var targetRect = suggestion.Target.ToRectangleF();
                    migratedSuggestion.Target = new ReviewItemLocation()
                    {
                        PageNumber = suggestion.PageNumber,
                        Top = targetRect.Top,
                        Left = targetRect.Left,
                        Right = targetRect.Right,
                        Bottom = targetRect.Bottom,
                        Angle = suggestion.Target.Angle
                    };

                    migratedSuggestion.TargetLocation = new ReviewItemLocation()
                    {
                        PageNumber = suggestion.PageNumber,
                        Left = suggestion.TargetLocation.Left,
                        Top = suggestion.TargetLocation.Top,
                        Right = suggestion.TargetLocation.Right,
                        Bottom = suggestion.TargetLocation.Bottom,
                    };

                    migrated.Add(migratedSuggestion);
                }
            }
            return migrated;
        }

        /// <summary>
        /// This overload maps the same fields as the GroupNode overload but takes a flat list. Null
        /// entries fail the as check and are skipped.
        /// </summary>
        public static List<Suggestion> MigrateSuggestionsFromReviewItemSuggestionToSuggestionObject(List<ReviewItemSuggestion> suggestions)
        {
            List<Suggestion> migrated = new List<Suggestion>();

            foreach (var item in suggestions)
            {
                var suggestion = item as ReviewItemSuggestion;
                if (suggestion != null)
                {
                    var _suggestion = (ReviewItemSuggestion)suggestion;
                    var contexts = _suggestion.ContextItems;
                    var migratedSuggestion = new Suggestion()
                    {
                        Amount = _suggestion.Amount,
                        Comment = _suggestion.Comment,
                        ContextItems = MigrateContextItemsToReviewItemContextObject(contexts),
                        ItemId = _suggestion.Guid,
                        FileName = suggestion.FileName,
                        PageNumber = suggestion.PageNumber,
                        ReviewType = suggestion.Type,
                        Status = suggestion.Status,
                        Notes = _suggestion.Notes,
                    };

                    var targetRect = suggestion.Target.ToRectangleF();
                    migratedSuggestion.Target = new ReviewItemLocation()
                    {
                        PageNumber = suggestion.PageNumber,
                        Top = targetRect.Top,
                        Left = targetRect.Left,
                        Right = targetRect.Right,
                        Bottom = targetRect.Bottom,
                        Angle = suggestion.Target.Angle
                    };

                    migratedSuggestion.TargetLocation = new ReviewItemLocation()
                    {
                        PageNumber = suggestion.PageNumber,
                        Top = suggestion.TargetLocation.Top,
                        Left = suggestion.TargetLocation.Left,
                        Right = suggestion.TargetLocation.Right,
                        Bottom = suggestion.TargetLocation.Bottom,
                    };

                    migrated.Add(migratedSuggestion);
                }
            }
            return migrated;
        }

        /// <summary>
        /// Each dictionary entry becomes one reference group keyed by its amount. The output order
        /// follows the dictionary's enumeration order.
        /// </summary>
        public static List<InternalConsistencyReference> MigrateIcReferencesFromIndexedLocationToIcReferencesObject(Dictionary<decimal, List<IndexedLocation>> updatedReferences)
        {
            List<InternalConsistencyReference> migrated = new List<InternalConsistencyReference>();

            foreach (var item in updatedReferences)
            {
                var internalConsistencyReference = new InternalConsistencyReference()
                {
                    Amount = item.Key,
                    References = new List<IndexedItemLocation>()
                };

                foreach (var ii_location in item.Value)
                {
                    internalConsistencyReference.References.Add(new IndexedItemLocation()
                    {
                        IndexType = ii_location.IndexType,
                        Top = ii_location.Top,
                        Left = ii_location.Left,
                        Right = ii_location.Right,
                        Bottom = ii_location.Bottom,
                        Text = ii_location.Text,
                        PageNumber = ii_location.PageNumber,
                        Angle = ii_location.Angle
                    });
                }

                migrated.Add(internalConsistencyReference);
            }

            return migrated;
        }

        public static List<Tickmark> MigrateFindingsFromReviewItemToTickmarkObject(List<ReviewItem> reviewItems)
        {
            List<Tickmark> migratedTickmarks = new List<Tickmark>();

            // A null list yields an empty list rather than null, so callers can always serialize
            // the result.
            if (reviewItems == null)
            {
                return migratedTickmarks;
            }

            foreach (var reviewItem in reviewItems)
            {
                var contexts = reviewItem.ContextItems;

                var migrated = new Tickmark()
                {
                    Amount = reviewItem.Amount,
                    Comment = reviewItem.Comment,
                    ContextItems = MigrateContextItemsToReviewItemContextObject(contexts),
                    CustomText = reviewItem.CustomText,
                    ItemId = reviewItem.Guid,
                    FileName = reviewItem.FileName,
                    IsOriginalSuggestion = reviewItem.OriginalSuggestion,
                    Orientation = reviewItem.Orientation,
                    PageNumber = reviewItem.PageNumber,
                    Resolved = reviewItem.Resolved,
                    ReviewType = reviewItem.Type,
                    Status = reviewItem.Status,
                    Text = reviewItem.Text,
                    Notes = reviewItem.Notes
                };

                // All three locations take PageNumber from the migrated tickmark, which was copied
                // from reviewItem. Only Target keeps an angle.
                var targetRect = reviewItem.Target.ToRectangleF();
                migrated.Target = new ReviewItemLocation()
                {
                    PageNumber = migrated.PageNumber,
                    Top = targetRect.Top,
                    Left = targetRect.Left,
                    Right = targetRect.Right,
                    Bottom = targetRect.Bottom,
                    Angle = reviewItem.Target.Angle
                };

                migrated.TargetLocation = new ReviewItemLocation()
                {
                    PageNumber = migrated.PageNumber,
                    Top = reviewItem.TargetLocation.Top,
                    Left = reviewItem.TargetLocation.Left,
                    Right = reviewItem.TargetLocation.Right,
                    Bottom = reviewItem.TargetLocation.Bottom,
                };

                // TickmarkLocation is only stored on tickmarks. Suggestions and context items have
                // no equivalent.
                migrated.TickmarkLocation = new ReviewItemLocation()
                {
                    PageNumber = migrated.PageNumber,
                    Top = reviewItem.TickmarkLocation.Top,
                    Left = reviewItem.TickmarkLocation.Left,
                    Right = reviewItem.TickmarkLocation.Right,
                    Bottom = reviewItem.TickmarkLocation.Bottom
                };


                migratedTickmarks.Add(migrated);
            }
            return migratedTickmarks;
        }

        /// <summary>
        /// Returns an empty list for a null group or one with no children. OfType drops any child
        /// that is not a ReviewContextItem. IsNavigationOnly is not set here, so it serializes as
        /// false.
        /// </summary>
        public static List<ReviewItemContext> MigrateContextItemsToReviewItemContextObject(GroupNode<ReviewContextItem> contexts)
        {
            List<ReviewItemContext> ReviewItemContexts = new List<ReviewItemContext>();

            if (contexts == null || contexts.Children.Count < 1)
            {
                return new List<ReviewItemContext>();
            }

            foreach (var item in contexts.Children.OfType<ReviewContextItem>())
            {
                var context = new ReviewItemContext()
                {
                    Amount = item.Amount,
                    IndexValue = item.IndexValue,
                    ItemId = item.Guid,
                    PageNumber = item.PageNumber,
                    FileName = item.FileName,
                    Status = item.Status,
                    ReviewType = item.Type,
                };

                var targetRect = item.Target.ToRectangleF();
                context.Target = new ReviewItemLocation()
                {
                    PageNumber = item.PageNumber,
                    Top = targetRect.Top,
                    Left = targetRect.Left,
                    Right = targetRect.Right,
                    Bottom = targetRect.Bottom,
                    Angle = item.Target.Angle
                };

                context.TargetLocation = new ReviewItemLocation()
                {
                    PageNumber = item.PageNumber,
                    Top = item.TargetLocation.Top,
                    Left = item.TargetLocation.Left,
                    Right = item.TargetLocation.Right,
                    Bottom = item.TargetLocation.Bottom,
                };

                ReviewItemContexts.Add(context);
            }

            return ReviewItemContexts;
        }

        /// <summary>
        /// Reverse mapping. Every suggestion target is tied to cyDocument's file name. Context
        /// items are tied to the document chosen by GetContextDocument, which is the prior-year
        /// document only for PreviousYearConsistency suggestions.
        /// </summary>
        public static List<ReviewItemSuggestion> MigrateSuggestionsFromSuggestionToReviewItemSuggestionObject(List<Suggestion> suggestions, IPribevioDocument cyDocument, IPribevioDocument pyDocument = null)
        {
            List<ReviewItemSuggestion> migrated = new List<ReviewItemSuggestion>();

            foreach (var sugg in suggestions)
            {
                var targetReviewSnip = MigrateReviewItemLocationToReviewSnip(sugg.Target);
                // This overwrites the file name taken from DocumentFilename in
                // MigrateReviewItemLocationToReviewSnip, so the stored name is not used for
                // targets.
                targetReviewSnip.FileName = cyDocument.FileName;

                var suggestion = new ReviewItemSuggestion(sugg.ReviewType, sugg.Amount, targetReviewSnip, sugg.Status, null, cyDocument, guid: sugg.ItemId.ToString()) { Notes = sugg.Notes };

                var contextDocument = GetContextDocument(sugg.ReviewType, cyDocument, pyDocument);

                foreach (var contextItem in sugg.ContextItems)
                {
                    var contextReviewSnip = MigrateReviewItemLocationToReviewSnip(contextItem.Target);
                    contextReviewSnip.FileName = contextDocument.FileName;
                    ReviewContextItem context;
                    // The branch follows the suggestion's ReviewType. Internal-consistency
                    // contexts are rebuilt from the IndexValue string, and all others from the
                    // numeric Amount.
                    if (sugg.ReviewType == ReviewType.InternalConsistency)
                    {
                        context = new ReviewContextItem(contextReviewSnip, contextItem.IndexValue, contextItem.FileName, contextDocument);
  
                    }
                    else
                    {
                        context = new ReviewContextItem(contextReviewSnip, contextItem.Amount, contextItem.FileName, contextDocument);
                    }
                    suggestion.AddContextItem(context);
                }

                migrated.Add(suggestion);
            }

            return migrated;
        }

        /// <summary>
        /// Rebuilds the amount-keyed reference map. Dictionary.Add throws ArgumentException if two
        /// references share the same Amount.
        /// </summary>
        public static Dictionary<decimal, List<IndexedLocation>> MigrateReferencesFromIndexedItemLocationToIndexedLocationObjects(IxdeLia.Index.Processor.Interfaces.IDocument document, List<InternalConsistencyReference> icReferences)
        {
            var migrated = new Dictionary<decimal, List<IndexedLocation>>();

            foreach (var item in icReferences)
            {
                var indexedLocations = new List<IndexedLocation>();
                foreach (var indexedItem in item.References)
                {
                    // IndexedLocation is built from width and height, so the stored edges are
                    // converted back. For example, Left 10, Right 60, Top 20, Bottom 45 gives
                    // width 50 and height 25.
                    indexedLocations.Add(new IndexedLocation(document, indexedItem.PageNumber, indexedItem.Left, indexedItem.Top, indexedItem.Right - indexedItem.Left, indexedItem.Bottom - indexedItem.Top, indexedItem.IndexType)
                    {
                        Angle = indexedItem.Angle,
                        Text = indexedItem.Text
                    });
                }
                migrated.Add(item.Amount, indexedLocations);
            }

            return migrated;
        }

        /// <summary>
        /// Reverse mapping for tickmarks. Context documents are chosen as for suggestions. Here
        /// each context item also gets a back-reference to its ReviewItem before it is added.
        /// </summary>
        public static List<ReviewItem> MigrateTickmarksFromTickmarkToReviewItemObjects(List<Tickmark> tickmarks, IPribevioDocument cyDocument, IPribevioDocument pyDocument = null)
        {
            List<ReviewItem> migrated = new List<ReviewItem>();

            foreach (var footnote in tickmarks)
            {
                var targetReviewSnip = MigrateReviewItemLocationToReviewSnip(footnote.Target);
                targetReviewSnip.FileName = cyDocument.FileName;

                var reviewItem = new ReviewItem(footnote.ReviewType, footnote.Amount, targetReviewSnip, footnote.Status, null, cyDocument, guid: footnote.ItemId.ToString(), orientation: footnote.Orientation)
                {
                    OriginalSuggestion = footnote.IsOriginalSuggestion,
                    CustomText = footnote.CustomText,
                    Text = footnote.Text,
                    Comment = footnote.Comment,
                    TickmarkLocation = new System.Drawing.RectangleF(footnote.TickmarkLocation.Left, footnote.TickmarkLocation.Top, footnote.TickmarkLocation.Right - footnote.TickmarkLocation.Left, footnote.TickmarkLocation.Bottom - footnote.TickmarkLocation.Top),
                    TargetLocation = new System.Drawing.RectangleF(footnote.TargetLocation.Left, footnote.TargetLocation.Top, footnote.TargetLocation.Right - footnote.TargetLocation.Left, footnote.TargetLocation.Bottom - footnote.TargetLocation.Top),
                    Notes = footnote.Notes
                };

                var contextDocument = GetContextDocument(footnote.ReviewType, cyDocument, pyDocument);

                foreach (var contextItem in footnote.ContextItems)
                {
                    var contextReviewSnip = MigrateReviewItemLocationToReviewSnip(contextItem.Target);
                    contextReviewSnip.FileName = contextDocument.FileName;

                    ReviewContextItem context;
                    // Unlike the suggestion path, this decides IndexValue versus Amount from the
                    // context item's own ReviewType.
                    if (contextItem.ReviewType == ReviewType.InternalConsistency)
                    {
                        context = new ReviewContextItem(contextReviewSnip, contextItem.IndexValue, contextItem.FileName, contextDocument);
                    }
                    else
                    {
                        context = new ReviewContextItem(contextReviewSnip, contextItem.Amount, contextItem.FileName, contextDocument);
                    }
                    context.ReviewItem = reviewItem;
                    reviewItem.AddContextItem(context);
                }

                migrated.Add(reviewItem);
            }

            return migrated;
        }

        /// <summary>
        /// Falls back to the current-year document when no prior-year document is given, even for
        /// PreviousYearConsistency.
        /// </summary>
        private static IPribevioDocument GetContextDocument(ReviewType reviewType, IPribevioDocument cyDocument, IPribevioDocument pyDocument = null)
        {
            if (reviewType == ReviewType.PreviousYearConsistency && pyDocument != null)
            {
                return pyDocument;
            }

            return cyDocument;
        }

        /// <summary>
        /// Returns null for a missing location. Blank ids become Guid.Empty. A non-blank id that is
        /// not a valid Guid makes Guid.Parse throw FormatException.
        /// </summary>
        private static ReviewSnip MigrateReviewItemLocationToReviewSnip(ReviewItemLocation target)
        {
            if (target == null)
            {
                return null;
            }

            Guid locationId = string.IsNullOrWhiteSpace(target.LocationId) ? Guid.Empty : Guid.Parse(target.LocationId);
            Guid documentId = string.IsNullOrWhiteSpace(target.DocumentId) ? Guid.Empty : Guid.Parse(target.DocumentId);
            string fileName = string.IsNullOrWhiteSpace(target.DocumentFilename) ? string.Empty : target.DocumentFilename;

            // Passes the four saved edges straight through, with no width or height conversion.
            // Angle is restored separately.
            return new ReviewSnip(locationId, documentId, fileName, string.Empty, target.PageNumber, target.Left, target.Top, target.Right, target.Bottom)
            {
                Angle = target.Angle
            };
        }

        /// <summary>
        /// Yields ProjectDataPath followed by the project Guid, and ensures the folder exists,
        /// including any missing parents.
        /// </summary>
        private string CreateProjectDirectory(Guid projectGuid)
        {
            var dbPath = Path.Combine(storageSettings.ProjectDataPath, projectGuid.ToString());
            Directory.CreateDirectory(dbPath);

            return dbPath;
        }
        
        /// <summary>
        /// Prefers the stored file name, then the last segment of the file path, then the id. For
        /// example, an empty name with path "C:\in\report.pdf" gives "report.pdf". An empty name
        /// and path with id "abc" gives "abc.pdf".
        /// </summary>
        private string GetDocumentDisplayName(string _originalFileName, string _originalFilePath, string documentId)
        {
            var displayName = string.IsNullOrEmpty(_originalFileName) ? Path.GetFileName(_originalFilePath) : _originalFileName;

            if (string.IsNullOrEmpty(displayName))
            {
                displayName = documentId + ".pdf";
            }

            return displayName;
        }
    }
}
