/*
 * Keeps an in-memory cache of document groups keyed by Guid alongside a backing data storage of
 * DAO records. Public methods write changes to the backing storage and update the cache directly.
 * The storage's change event also replays create, update and delete operations onto the cache,
 * then raises DocumentGroupsChanged. The cache starts empty in the constructor and is filled only
 * by these calls and change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.DataStorage;
using QualeZo.Utils;
using IxdeLia.Domain.Models.Documents;
using IxdeLia.Storage.Base;
using QualeZo.Models;
using log4net;
using Mapster;

namespace QualeZo.Storage
{
    public class DocumentGroupStorage : IDocumentGroupStorage
    {
        readonly IDataStorage<DocumentGroupDao> documentGroupStorage;
        /// <summary>
        /// Holds the same instances handed to callers, so updates to Name show through every
        /// reference.
        /// </summary>
        readonly Dictionary<Guid, DocumentGroup> documentGroups;
        public ILog Logger { get; }

        public event EventHandler DocumentGroupsChanged;
        public DocumentGroupStorage(IDataStorage<DocumentGroupDao> documentGroupStorage,
            ILog logger)
        {
            Logger = logger;
            this.documentGroupStorage = documentGroupStorage;
            this.documentGroups = new Dictionary<Guid, DocumentGroup>();
            this.documentGroupStorage.DataStorageChanged += DataStorageChanged_DataStorageChanged;
        }

        /// <summary>
        /// Create adds only when the Guid is absent, so an echo of a group this class already
        /// cached does not make Dictionary.Add throw on a duplicate key. Update copies only the
        /// Name into the cached instance and keeps its identity. Delete is a no-op when the Guid is
        /// missing. Any exception is logged and swallowed, and the change event is then not raised
        /// for that batch.
        /// </summary>
        private void DataStorageChanged_DataStorageChanged(object sender, DataStorageChangedEventArgs<DocumentGroupDao> args)
        {
            try
            {
                foreach (ProcessedOperation<DocumentGroupDao> processedOperation in args.ProcessedOperations)
                {
                    documentGroups.TryGetValue(processedOperation.Id, out var documentGroup);

                    switch (processedOperation.Type)
                    {
                        case OperationType.Create:
                            if (documentGroup is null)
                            {
                                documentGroups.Add(processedOperation.Id, processedOperation.DataRecord!.MapToDocumentGroup());
                            }
                            break;
                        case OperationType.Update:
                            if (documentGroup is not null)
                            {
                                documentGroups[processedOperation.Id].Name = processedOperation.DataRecord!.MapToDocumentGroup().Name;
                            }
                            break;
                        case OperationType.Delete:
                            documentGroups.Remove(processedOperation.Id);
                            break;
                    }
                }
                // Raised once per batch, after all operations have been applied.
                DocumentGroupsChanged?.Invoke(this, EventArgs.Empty);
            } catch (Exception e)
            {
                Logger.Error(nameof(DataStorageChanged_DataStorageChanged), e);
            }
        }

        public DocumentGroup Create(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name cannot be null or whitespace");
            }

            // Matching is by substring against every stored record, so "Report" matches both
            // "Report 2" and "Monthly Report".
            var existingGroupsWithSimilarName = documentGroupStorage
                .ReadAll()
                .Where(group => group.Name.Contains(name))
                .Select(group => group.Name)
                .ToList();
            if (existingGroupsWithSimilarName.Any())
            {
                // Starting at 0 means any match yields a suffix of at least 1. For example, if the
                // extracted numbers are 0 and 2, the maximum is 2 and "Report" becomes "Report 3".
                var highestMatchingGroupIndex = 0;
                foreach (string existingName in existingGroupsWithSimilarName)
                {
                    var matchingGroupIndex = existingName.ExtractNumericPart();
                    highestMatchingGroupIndex = Math.Max(highestMatchingGroupIndex, matchingGroupIndex);
                }

                name += $" {highestMatchingGroupIndex + 1}";
            }

            var group = new DocumentGroup(Guid.NewGuid(), name);
            documentGroupStorage.Create(group.MapToDao());
            // Cached at once, so the later Create echo from the storage event is skipped.
            documentGroups.Add(group.Guid, group);
            return group;
        }

        public void CreateMultiple(List<DocumentGroup> groups)
        {
            // Groups with blank names are dropped, and groups whose Guid is already cached are not
            // re-added.
            var validGroups = groups.Where(group => !string.IsNullOrWhiteSpace(group.Name));
            bool anyGroupIsNew = false;
            foreach (var group in validGroups)
            {
                if (!documentGroups.ContainsKey(group.Guid))
                {
                    documentGroups.Add(group.Guid, group);
                    anyGroupIsNew = true;
                }
            }

            // Nothing is persisted unless at least one group was new to the cache.
            if (anyGroupIsNew)
            {
                documentGroupStorage.BatchCreate(validGroups.Select(dg => dg.MapToDao()));
            }
        }

        public IEnumerable<DocumentGroup> GetAll()
        {
            // Returns the dictionary's live Values view rather than a snapshot. Enumerating it
            // while the cache changes throws InvalidOperationException.
            return documentGroups.Values;
        }

        public DocumentGroup? Find(Func<DocumentGroup, bool> func)
        {
            // Returns the first match in dictionary order, or null when nothing matches.
            return documentGroups.Values.FirstOrDefault(func);
        }

        public DocumentGroup Rename(DocumentGroup group, string name)
        {
            // Membership is checked by Guid only, and the caller's instance is the one renamed.
            if (!documentGroups.ContainsKey(group.Guid))
            {
                throw new ArgumentException("groupdoes not exist in the storage");
            }
            group.Name = name;
            documentGroupStorage.Update(group.MapToDao());
            return group;
        }

        public void Delete(DocumentGroup group)
        {
            if (!documentGroups.ContainsKey(group.Guid))
            {
                throw new ArgumentException("groupdoes not exist in the storage");
            }
            // Removed from the cache first, so the storage's Delete event finds nothing left to
            // remove.
            documentGroups.Remove(group.Guid);
            documentGroupStorage.Delete(group.MapToDao());
        }
    }
}
