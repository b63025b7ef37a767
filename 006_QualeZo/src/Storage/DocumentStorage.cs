using QualeZo.Interfaces;
using QualeZo.Models;
using QualeZo.Utils;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.DataStorage;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Storage.Base;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace QualeZo.Storage
{
	/// <summary>
	/// Holds the workbook's documents in memory, keyed by file name, and mirrors every change into
	/// DocumentDataStorage. It also applies remote changes arriving through DataStorageChanged and
	/// raises the matching events.
	/// </summary>
	public class DocumentStorage<TDocument> : IDocumentStorage<TDocument>, IDisposable where TDocument : Document
	{
		protected readonly IFileSerializer<TDocument> fileSerializer;
		protected readonly IEmbeddedFileDeserializer<TDocument> fileDeserializer;
		private readonly DocumentAwaiter<TDocument> documentAwaiter;
		private readonly CancellationToken globalCancellationToken;

		public event EventHandler<TDocument> FirstDocumentAdded;

		/// <summary>
		/// Occurs when Documents are added in memory.
		/// </summary>
		public event EventHandler<IEnumerable<TDocument>> DocumentsAdded;

		/// <summary>
		/// Occurs when Documents are removed in memory.
		/// </summary>
		public event EventHandler<IEnumerable<TDocument>> DocumentsRemoved;

		/// <summary>
		/// Occurs when Documents are updated in memory.
		/// </summary>
		public event EventHandler<IEnumerable<TDocument>> DocumentsUpdated;

		/// <summary>
		/// Occurs when Documents are added in memory, while the Event was occurring a remote event.
		/// </summary>
		public event EventHandler<IEnumerable<TDocument>> DocumentsAddedRemotely;

		/// <summary>
		/// Occurs when Documents are updated in memory, while the Event was occurring a remote event.
		/// </summary>
		public event EventHandler<IEnumerable<TDocument>> DocumentsUpdatedRemotely;

		/// <summary>
		/// Occurs when existing groups are removed/added
		/// </summary>
		public event EventHandler DocumentGroupsChanged;

		/// <summary>
		/// Occurs when default folders setting is modified externally (e.g. by another user on Excel Online).
		/// </summary>
		public event FoldersChangedHandler FoldersChanged;

		/// <summary>
		/// A document was renamed.
		/// </summary>
		public event DocumentRenamedHandler DocumentRenamed;

		/// <summary>
		/// Document dictionary. Requires inheriting classes to set the initial value.
		/// </summary>
		protected ConcurrentDocumentDictionary<TDocument> documents { get; set; }

		/// <summary>
		/// Built fresh on every read by filtering documents on Missing, so each access returns a
		/// separate dictionary. When nothing is missing it is an empty one.
		/// </summary>
		protected ConcurrentDocumentDictionary<TDocument> documentsNotFound
		{
			get
			{
				var downloadedDocuments = GetNotFoundDocumentsDictionary();

				if (downloadedDocuments == null || !downloadedDocuments.Any())
				{
					return new ConcurrentDocumentDictionary<TDocument>();
				}

				return downloadedDocuments;
			}
		}

		public IDocumentGroupStorage DocumentGroupStorage { get; }
		private IDataStorage<DocumentMetadataDao> DocumentDataStorage { get; }
		private IDocumentFactory<TDocument> DocumentFactory { get; }
		private ILog Logger { get; }

		/// <summary>
		/// False both when the document collection is null and when it holds no entries.
		/// </summary>
		public bool ContainsDocuments
		{
			get
			{
				var documents = GetAllDocuments();

				if (documents == null)
				{
					return false;
				}

				return documents.Any();
			}
		}

		public DocumentStorage(
			IFileSerializer<TDocument> fileSerializer,
			IEmbeddedFileDeserializer<TDocument> fileDeserializer,
			IDocumentGroupStorage documentGroupStorage,
			IDataStorage<DocumentMetadataDao> documentDataStorage,
			IDocumentFactory<TDocument> documentFactory,
			ILog logger,
			CancellationToken globalCancellationToken
			)
		{
			this.fileSerializer = fileSerializer;
			this.fileDeserializer = fileDeserializer;

			this.DocumentGroupStorage = documentGroupStorage;

			DocumentDataStorage = documentDataStorage;
			this.DocumentFactory = documentFactory;
			Logger = logger;
			this.globalCancellationToken = globalCancellationToken;

			this.documents = new ConcurrentDocumentDictionary<TDocument>();

			// The awaiter gets the update callback and the dao factory so it can raise
			// DocumentsUpdated once a waited-for file becomes readable.
			this.documentAwaiter = new DocumentAwaiter<TDocument>(logger, InvokeDocumentsUpdated, CreateDocumentFromDao);

			// Unsubscribed again in Dispose.
			DocumentDataStorage.DataStorageChanged += DocumentDataStorage_DataStorageChanged;
		}

		/// <summary>
		/// Applies a batch of remote operations in this order: adds, deletes, updates. Exceptions
		/// are logged and not rethrown, so one bad record ends the whole batch.
		/// </summary>
		private void DocumentDataStorage_DataStorageChanged(object sender, DataStorageChangedEventArgs<DocumentMetadataDao> e)
		{
			try
			{
				// Captured before any adds so that FirstDocumentAdded fires only when the storage
				// was empty before this batch.
				var currentDocumentCount = this.documents.Count;

				var documentsAdded = e.ProcessedOperations
					.Where(x => x.Type == OperationType.Create)
					.Select(x => CreateDocumentFromDao(x.DataRecord))
					.ToList();

				// Records of UPDATE operations; they are matched to existing documents by Guid
				// further down.
				var addedDaos = e.ProcessedOperations
					.Where(x => x.Type == OperationType.Update)
					.Select(x => x.DataRecord)
					.ToList();

				var deletedDaoIds = e.ProcessedOperations
					.Where(x => x.Type == OperationType.Delete)
					.Select(x => x.DataRecord.Id)
					.ToList();

				// Names already present are skipped by TryAdd, so the result can be shorter than
				// documentsAdded.
				var documentsAddedResult = AddDocumentsToMemoryAndAwaitConvertedDocuments(documentsAdded, this.documents);

				if (documentsAdded.Count > 0 && documentsAddedResult.Any())
				{
					DocumentsAdded?.Invoke(this, documentsAddedResult);
					DocumentsAddedRemotely?.Invoke(this, documentsAddedResult);
				}

				if (deletedDaoIds.Count > 0)
				{
					// Deleted ids leave the wait list first, so the awaiter cannot later raise an
					// update for a document that is gone.
					documentAwaiter.RemoveDocumentsFromWaitList(deletedDaoIds);

					var removedDocuments = RemoveDocumentByGuid(deletedDaoIds);

					if (removedDocuments.Any())
					{
						DocumentsRemoved?.Invoke(this, removedDocuments);
					}
				}

				if (addedDaos.Count > 0)
				{
					// Documents still being awaited receive the new metadata too, not only the
					// ones already in memory.
					documentAwaiter.UpdateDocumentsInWaitList(addedDaos);

					var updatedDocuments = new List<TDocument>(addedDaos.Count);

					foreach (var dao in addedDaos)
					{
						// An UPDATE for an unknown Guid, or one that changes no field, raises no
						// event.
						if (TryGetDocumentById(dao.Id, out var document) && UpdateDocumentFromDao(document, dao))
						{
							updatedDocuments.Add(document);
						}
					}

					if (updatedDocuments.Count > 0)
					{
						DocumentsUpdated?.Invoke(this, updatedDocuments);
						DocumentsUpdatedRemotely?.Invoke(this, updatedDocuments);
					}
				}

				// Fires with the alphabetically first document, which is not necessarily one from
				// this batch.
				if (currentDocumentCount == 0 && documentsAddedResult.Count > 0)
				{
					FirstDocumentAdded?.Invoke(this, GetFirstAlphabeticalDocument());
				}

				// Invoke the event to make sure the Groups on the UI are up to date
				DocumentGroupsChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Logger.Error(nameof(DocumentDataStorage_DataStorageChanged), ex);
			}
		}

		private void InvokeDocumentsUpdated(List<TDocument> documentsToUpdate)
		{
			DocumentsUpdatedRemotely?.Invoke(this, documentsToUpdate);
			DocumentsUpdated?.Invoke(this, documentsToUpdate);
		}

		private TDocument CreateDocumentFromDao(DocumentMetadataDao dao)
		{
			return DocumentFactory.Create(this, dao);
		}

		private bool UpdateDocumentFromDao(TDocument doc, DocumentMetadataDao dao)
		{
			// The update relies on matching identity, so a mismatch throws instead of overwriting
			// another document.
			if (doc.Guid != dao.Id)
			{
				throw new ArgumentException($"Guid mismatch between dao and doc: {dao.Id} vs {doc.Guid}; not updating document.");
			}

			var anyUpdated = false;

			if (doc.FileName != dao.Name)
			{
				var oldName = doc.FileName;
				doc.FileName = dao.Name;

				anyUpdated = true;

				// Embedded data is stored under the file name, so it is saved again under the new
				// name.
				if (doc.StorageType == StorageType.CustomXml)
				{
					fileSerializer.SaveDocumentStream(doc, doc.GetCachedStream(), false);
				}

				// the key in 'documents' is the same as the filename, so both will need to be updated

				documents.TryRemove(oldName, out var _);
				// The dictionary key must follow FileName, or lookups by the new name would fail.
				documents.TryAdd(doc.FileName, doc);

				DocumentRenamed?.Invoke(oldName, doc.FileName);
			}

			if (doc.Compressed != dao.Compressed)
			{
				doc.Compressed = dao.Compressed;
				anyUpdated = true;
			}

			// A group id with no matching group leaves the document ungrouped (null).
			var selectedGroup = GetAllDocumentGroups().FirstOrDefault(group => group.Guid == dao.DocumentGroupId);

			if (doc.Group != selectedGroup)
			{
				doc.Group = selectedGroup;
				anyUpdated = true;
			}

			if (doc.FilePath != dao.Path)
			{
				doc.FilePath = dao.Path;
				anyUpdated = true;
			}

			if (doc.RelativeFilePath != dao.RelativePath)
			{
				doc.RelativeFilePath = dao.RelativePath;
				anyUpdated = true;
			}

			if (doc.ImportedAt != dao.ImportedAt)
			{
				doc.ImportedAt = dao.ImportedAt;
				anyUpdated = true;
			}

			if (doc.ImportedBy != dao.ImportedBy)
			{
				doc.ImportedBy = dao.ImportedBy;
				anyUpdated = true;
			}

			if (doc.ModifiedBy != dao.ModifiedBy)
			{
				doc.ModifiedBy = dao.ModifiedBy;
				anyUpdated = true;
			}

            if (doc.Password != dao.Password)
            {
                doc.Password = dao.Password;
                anyUpdated = true;
            }

            // A new checksum means the cached data no longer matches, so the cache is dropped as
            // well.
            if (doc.ExpectedChecksum != dao.Checksum)
			{
				doc.SetExpectedChecksum(dao.Checksum, true);
				doc.InvalidateCachedDocumentData();
				anyUpdated = true;
			}

			return anyUpdated;
		}

		/// <summary>
		/// User has changed default folders on another computer (Excel Online) and the change has been synced.
		/// </summary>
		public void FoldersChangedExternally()
		{
			FoldersChanged?.Invoke();
		}

		public void UnchunkDocuments()
		{
			// Reads every document's cached stream into Base64, keyed by file name. Two documents
			// with the same FileName would make ToDictionary throw.
			var allDocumentsWithChunks = GetAllDocuments().ToDictionary(document => document.FileName, document => Convert.ToBase64String(StreamUtils.ReadToEnd(document.GetCachedStream())));

			var leftOverChunks = fileSerializer.SaveDocumentsUnchunked(allDocumentsWithChunks);

			// Leftover chunks are removed only when there was at least one document.
			if (allDocumentsWithChunks.Count > 0)
			{
				fileSerializer.RemoveAllDocuments(leftOverChunks);
			}
		}

		/// <summary>
		/// Get filename Dictionary containing all the documents.
		/// </summary>
		public Dictionary<string, TDocument> GetDocumentsDictionary()
		{
			return documents.ToDictionary(
				d => d.Key,
				d => d.Value);
		}

		/// <summary>
		/// RETURNS: Whether a document exists with the given file name.
		/// </summary>
		public bool ContainsDocument(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			// A name that is present but not available for processing counts as absent.
			return documents.TryGetValue(fileName, out var document)
				&& document.IsAvailableForProcessing();
		}

		public bool ContainsNotFoundDocument(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			return documentsNotFound.ContainsKey(fileName);
		}

		/// <summary>
		/// RETURNS: Document with the corresponding file name, or NULL if missing.
		/// </summary>
		public TDocument GetDocument(string fileName)
		{
			if (string.IsNullOrEmpty(fileName) || !documents.ContainsKey(fileName))
			{
				return null;
			}

			return documents[fileName];
		}

		/// <summary>
		/// RETURNS: Document with the corresponding file name, or NULL if missing.
		/// </summary>
		public TDocument GetNotFoundDocument(string fileName)
		{
			if (string.IsNullOrEmpty(fileName) || !documentsNotFound.ContainsKey(fileName))
			{
				return null;
			}

			return documentsNotFound[fileName];
		}

		public bool TryGetDocument(string fileName, out TDocument document)
		{
			return documents.TryGetValue(fileName, out document);
		}

		public bool TryGetNotFoundDocument(string fileName, out TDocument document)
		{
			return documentsNotFound.TryGetValue(fileName, out document);
		}

		public IEnumerable<TDocument> GetFoundDocuments()
		{
			// FilterDictionary may return null, so an empty dictionary is used in that case.
			return (documents.FilterDictionary(doc => !doc.Value.Missing) ?? new ConcurrentDocumentDictionary<TDocument>()).Values;
		}

		public IEnumerable<TDocument> GetNotFoundDocuments()
		{
			return (documents.FilterDictionary(doc => doc.Value.Missing) ?? new ConcurrentDocumentDictionary<TDocument>()).Values;
		}

		private ConcurrentDocumentDictionary<TDocument> GetNotFoundDocumentsDictionary()
		{
			return documents.FilterDictionary(doc => doc.Value.Missing) ?? new ConcurrentDocumentDictionary<TDocument>();
		}

		/// <summary>
		/// RETURNS: All documents in our cache.
		/// </summary>
		public IEnumerable<TDocument> GetAllDocuments()
		{
			return documents.Values;
		}

		public bool RenameFileAndSave(TDocument document, string newFileName, bool embeddedMode, string modifiedBy)
		{
			// The rename is refused for an unchanged name, an empty name, or a name already used
			// by another document.
			if (document.FileName == newFileName
				|| string.IsNullOrEmpty(newFileName)
				|| documents.GetKeys().Contains(newFileName))
			{
				return false;
			}

			var oldFileName = document.FileName;
			document.FileName = newFileName;

			if (embeddedMode)
			{
				// In embedded mode the data is stored again under the new name, but metadata is
				// not written here; the Update call below does that once.
				using var documentMemoryStream = document.GetCachedStream();
				SaveBinaryDataStream(document, documentMemoryStream, saveMetadata: false);
			}

			document.ModifiedBy = modifiedBy;
			// Persisted before the in-memory key changes, so the return value reflects only the
			// re-keying.
			DocumentDataStorage.Update(document.MapToDao());

			DocumentRenamed?.Invoke(oldFileName, newFileName);

			// Our internal dictionary is keyed by the filename, which has changed, so we need to update.
			return documents.TryRemove(oldFileName, out var _) && documents.TryAdd(document.FileName, document);
		}

		public IEnumerable<string> GetFileNames()
		{
			return documents.GetKeys();
		}

		/// <summary>
		/// Saves a new document to memory and disk. The filename must not exist yet.
		/// RETURNS: Whether the document was added.
		/// </summary>
		public bool SaveNewDocument(TDocument document)
		{
			return SaveNewDocuments(new List<TDocument>() { document }).Any();
		}

		public IEnumerable<TDocument> SaveNewDocuments(IEnumerable<TDocument> documents)
		{
			return BatchSaveDocuments(documents, this.documents);
		}

		public IEnumerable<TDocument> SaveMissingDocuments(IEnumerable<TDocument> documents)
		{
			return BatchSaveDocuments(documents, this.documents);
		}

		/// <summary>
		/// Metadata is created and DocumentsAdded is raised only for the documents that were
		/// actually added to memory.
		/// </summary>
		private IEnumerable<TDocument> BatchSaveDocuments(IEnumerable<TDocument> documentsToSave, ConcurrentDocumentDictionary<TDocument> inMemoryStorage)
		{
			var documentsToAddToStorage = AddDocumentsToMemory(documentsToSave, inMemoryStorage);

			if (documentsToAddToStorage.Any())
			{
				DocumentDataStorage.BatchCreate(documentsToAddToStorage.Select(document => document.MapToDao()));

				DocumentsAdded?.Invoke(this, documentsToAddToStorage);
			}

			return documentsToAddToStorage;
		}

		/// <summary>
		/// Unlike AddDocumentsToMemory, this does no cross-check against missing documents; TryAdd
		/// alone rejects duplicate names.
		/// </summary>
		private List<TDocument> AddDocumentsToMemoryAndAwaitConvertedDocuments(IEnumerable<TDocument> documentsToSaveToMemory, ConcurrentDocumentDictionary<TDocument> inMemoryStorage)
		{
			var addedToDictionaryList = new List<TDocument>();
			var documentsToAddToWaitQueue = new List<TDocument>();

			foreach (var document in documentsToSaveToMemory)
			{
				if (inMemoryStorage.TryAdd(document.FileName, document))
				{
					addedToDictionaryList.Add(document);

					// Noticed delay when the document was downloaded (e.g. TeamSite), that's why we should wait for the document
					if (!document.DocumentExistsInFileSystemAndCanBeRead())
					{
						documentsToAddToWaitQueue.Add(document);
					}
				}
			}

			if (documentsToAddToWaitQueue.Any())
			{
				// Waiting is tied to the global token, so shutdown cancels pending waits.
				documentAwaiter.WaitForDocuments(documentsToAddToWaitQueue, globalCancellationToken);
			}

			return addedToDictionaryList;
		}

		private bool ShouldWaitForDocument(TDocument document)
		{
			// We should always rely on relative file path for EXCEL, but let us be safe and confirm if either exists.
			return UriUtils.FileExistsRelative(Path.ChangeExtension(document.RelativeFilePath, null), document.WorkbookPath);
		}

		private List<TDocument> AddDocumentsToMemory(IEnumerable<TDocument> documentsToSaveMemory, ConcurrentDocumentDictionary<TDocument> inMemoryStorage)
		{
			var addedToDictionaryList = new List<TDocument>();

			// Eliminate any documents whose name collides with a previously-added document (both found and not found) or if the dictionary already contains a doc with that name.
			foreach (var document in documentsToSaveMemory.Where(document => document != null && !string.IsNullOrEmpty(document.FileName)))
			{
				// A name is rejected if it already exists among found or missing documents,
				// whichever dictionary is the target.
				if (!documents.ContainsKey(document.FileName)
					&& !documentsNotFound.ContainsKey(document.FileName)
					&& inMemoryStorage.TryAdd(document.FileName, document))
				{
					addedToDictionaryList.Add(document);
				}
			}

			return addedToDictionaryList;
		}

		public string SaveBinaryDataStream(TDocument document, Stream stream, bool saveMetadata = true, bool forceSaveNew = false)
		{
			var documentSavedAtRelativeUri = fileSerializer.SaveDocumentStream(document, stream, forceSaveNew);

			// We changed the saved data, so invalidate caches.
			document.InvalidateCachedDocumentData();

			// Metadata is written only when the serializer returned a location and the caller
			// asked for it.
			if (documentSavedAtRelativeUri != null && saveMetadata)
			{
				DocumentDataStorage.Update(document.MapToDao());
			}

			return documentSavedAtRelativeUri;
		}

		/// <summary>
		/// Updates the documents.
		/// Invokes the documents_Updated event once
		/// </summary>
		public void UpdateDocumentsAndSave(IEnumerable<TDocument> documents)
		{
			if (documents.Any())
			{
				DocumentDataStorage.BatchUpdate(documents.Select(doc => doc.MapToDao()));

				// Reverse map from document to its current key, used to detect documents whose
				// FileName changed.
				Dictionary<TDocument, string> keyDocDict = new Dictionary<TDocument, string>();

				foreach (var key in this.documents.Keys)
				{
					keyDocDict[this.documents[key]] = key;
				}

				foreach (var document in documents)
				{
					//update the keys, if needed
					if (keyDocDict.ContainsKey(document) && 
						!string.Equals(keyDocDict[document], document.FileName, StringComparison.CurrentCultureIgnoreCase))
					{
						this.documents.TryRemove(keyDocDict[document], out var _);
						this.documents.TryAdd(document.FileName, document);

						DocumentRenamed?.Invoke(keyDocDict[document], document.FileName);
					}
				}

				// Raised once for the whole batch, even when no key changed.
				DocumentsUpdated?.Invoke(this, documents.ToList());
			}
		}

		/// <summary>
		/// Gets the first found document
		/// </summary>
		/// <param name="document"></param>
		/// <returns></returns>
		public bool TryGetFirstDocument(out TDocument document)
		{
			document = null;

			if (documents.Any())
			{
				// Returns the first document that is not missing; it is null if all are missing.
				document = documents.Values.FirstOrDefault(doc => !doc.Missing);
			}

			return document != null;
		}

		public bool TryGetFirstNotFoundDocument(out TDocument document)
		{
			document = null;

			if (documentsNotFound.Any())
			{
				document = documentsNotFound.Values.FirstOrDefault();
			}

			return document != null;
		}

		public bool TryRemoveDocument(string fileName)
		{
			return this.documents.TryRemove(fileName, out var _);
		}

		public bool RemoveDocumentsAndSave(IEnumerable<TDocument> documentsToRemove)
		{
			// Removal is by Guid, so documents passed in with stale names are still found.
			var documents = RemoveDocumentByGuid(documentsToRemove.Select(d => d.Guid));

			if (documents.Any())
			{
				DocumentDataStorage.BatchDelete(documents.Select(doc => doc.MapToDao()));

				DocumentsRemoved?.Invoke(this, documents);
			}

			return documents.Any();
		}

		private HashSet<TDocument> RemoveDocumentByGuid(IEnumerable<Guid> guids)
		{
			var docIds = new HashSet<Guid>(guids);

			return documents.RemoveByGuid(docIds);
		}

		public virtual void Dispose()
		{
			DocumentDataStorage.DataStorageChanged -= DocumentDataStorage_DataStorageChanged;
			documents = null;
		}

		/// <summary>
		/// Gets the Document Group and the corresponding documents.
		/// </summary>
		/// <param name="documentGroupsToFilter"> Optional. If specified, will filter only by the listed Document Groups. Pass an empty list for filtering no results.</param>
		/// <param name="groupResults">Optional. If false, will return a Document Group with null key and a list of all documents. </param>
		/// <returns> Returns a Dictionary object with the Document Field (String) and List of Documents (List of type Document).</returns>
		public Dictionary<DocumentGroup, List<TDocument>> GetDocumentsByDocumentGroup(IEnumerable<DocumentGroup> documentGroupsToFilter = null, bool groupResults = false)
		{
			IEnumerable<TDocument> documentList = GetAllDocuments();
			var result = new Dictionary<DocumentGroup, List<TDocument>>();

			if (documentGroupsToFilter == null)
			{
				if (groupResults)
				{
					foreach (var group in documentList.GroupBy(doc => doc.Group))
					{
						if (group.Key != null)
						{
							result.Add(group.Key, group.ToList());
						}
					}
				}
				// With no filter, the all-documents group is always present, after any per-group
				// entries.
				result.Add(DocumentGroup.AllDocumentsGroup, documentList.ToList());
			}
			else
			{
				// The all-documents group is recognised by name, not by reference.
				if (documentGroupsToFilter.Any(k => k.Name == DocumentGroup.AllDocumentsGroup.Name))
				{
					result.Add(DocumentGroup.AllDocumentsGroup, documentList.ToList());
				}
				if (documentGroupsToFilter.Any(k => k.Name != DocumentGroup.AllDocumentsGroup.Name))
				{
					// Ungrouped documents never appear under a specific group.
					documentList = documentList.Where(doc => doc.Group != null);
					documentList = documentList.Where(doc => documentGroupsToFilter.Any(f => f.Name == doc.Group.Name));

					foreach (var group in documentList.GroupBy(doc => doc.Group))
					{
						result.Add(group.Key, group.ToList());
					}

					// Requested groups with no documents still appear, each with an empty list.
					foreach (var entry in documentGroupsToFilter.Where(k => !result.Select(r => r.Key).Contains(k)))
					{
						result.Add(entry, new List<TDocument>());
					}
				}
			}

			return result;
		}

		public IEnumerable<DocumentGroup> GetAllDocumentGroups()
		{
			return DocumentGroupStorage.GetAll();
		}

		public bool DocumentGroupExists(string documentGroupName, out int documentCount)
		{
			documentCount = 0;
			IEnumerable<TDocument> documentList = GetAllDocuments();

			if (string.IsNullOrEmpty(documentGroupName))
			{
				return false;
			}

			// The all-documents group always exists and counts every document, missing ones
			// included.
			if (documentGroupName == DocumentGroup.AllDocumentsGroup.Name)
			{
				documentCount = documentList.Count();
				return true;
			}

			// A name with no stored group returns false with a count of 0, even if some documents
			// carry that group name.
			if (DocumentGroupStorage.Find(docgrp => docgrp.Name == documentGroupName) == null)
			{
				return false;
			}

			documentCount = documentList.Count(doc => doc.Group != null && doc.Group.Name == documentGroupName);
			return true;
		}

		/// <summary>
		/// Re-computes the relative file paths, if the workbook path is specified
		/// </summary>
		/// <param name="workbookPath"></param>
		public void UpdateAllRelativePaths(string workbookPath)
		{
			if (string.IsNullOrEmpty(workbookPath))
			{
				return;
			}

			var documentsToUpdate = new List<TDocument>();

			foreach (var document in GetAllDocuments())
			{
				// Documents without an absolute path are left untouched.
				if (!string.IsNullOrEmpty(document.FilePath))
				{
					var updatedFilePath = UriUtils.GetFullPathRelativeToWorkbookPath(workbookPath, document.RelativeFilePath);

					// A missing document whose relative path now resolves to an existing file is
					// marked found again and takes that absolute path.
					if (document.Missing && UriUtils.FileExistsAbsolute(updatedFilePath))
					{
						document.Missing = false;
						document.FilePath = updatedFilePath;
						documentsToUpdate.Add(document);
					}
					else
					{
						var relativeFilePath = UriUtils.GetRelativeToWorkbookPath(workbookPath, document.FilePath);

						// Stored only when a genuinely relative path results, one that differs
						// from the absolute path and from the current value.
						if (relativeFilePath != document.FilePath && relativeFilePath != document.RelativeFilePath)
						{
							document.RelativeFilePath = relativeFilePath;
							documentsToUpdate.Add(document);
						}
					}

				}
			}

			if (documentsToUpdate.Any())
			{
				UpdateDocumentsAndSave(documentsToUpdate);
			}
		}

		/// <summary>
		/// Get the first document in alphabetical order.
		/// </summary>
		/// <returns></returns>
		public TDocument GetFirstAlphabeticalDocument()
		{
			// First throws when there are no documents; callers need at least one.
			return GetAllDocuments().OrderBy(d => d.FileName).First();
		}

		private bool TryGetDocumentById(Guid id, out TDocument foundDocument)
		{
			foundDocument = documents.Values.FirstOrDefault(doc => doc.Guid == id);

			return foundDocument != null;
		}

		/// <summary>
		/// Attempts to determine if a filename conflicts with any documents
		/// </summary>
		/// <param name="fileName"> The file name</param>
		/// <returns>A list of conflicting documents</returns>
		public List<TDocument> GetDocumentsWithSameName(string fileName)
		{
			var withoutExt = Path.GetFileNameWithoutExtension(fileName);
			var matchingDocs = new List<TDocument>();

			foreach (var document in GetAllDocuments())
			{
				// Both tests must pass: the name contains the base name ignoring case, and has a
				// "(n)" suffix. For example, "Report.pdf" matches "Report (2).pdf" but not
				// "Report.pdf" itself.
				var nameMatch = document.FileName.IndexOf(withoutExt, StringComparison.OrdinalIgnoreCase) >= 0;
				var nameRegex = System.Text.RegularExpressions.Regex.Match(document.FileName, @"\(\d+\)");

				if (nameMatch && nameRegex.Success)
				{
					matchingDocs.Add(document);
				}
			}
			return matchingDocs;
		}
	}
}
