/*
 * A concurrent map from lowercased keys to documents. The key-taking members hide the
 * ConcurrentDictionary ones and lower the key first, so lookups ignore case. The lowering applies
 * only through this type; a reference typed as ConcurrentDictionary reaches the base members with
 * the key unchanged. Snapshots, filtering and bulk removal by Guid build on these members.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QualeZo.Models;

namespace QualeZo.Utils
{
    public class ConcurrentDocumentDictionary<T> : ConcurrentDictionary<string, T>
    where T : Document
    {
        public ConcurrentDocumentDictionary() : base()
        {
        }

        public bool ContainsKey(string key)
        {
            var lowerKey = key.ToLower();
            return base.ContainsKey(lowerKey);
        }

        new public T this[string key]
        {
            get => base[key.ToLower()];

            set => base[key.ToLower()] = value;
        }

        public ICollection<string> GetKeys()
        {
            if (this.Keys.Count > 0)
            {
                return Keys.Select(k => k.ToLower()).ToList();
            }

            return new List<string>();
        }

        new public bool TryAdd(string key, T value) => base.TryAdd(key.ToLower(), value);

        new public bool TryRemove(string key, out T doc) => base.TryRemove(key.ToLower(), out doc);

        new public T AddOrUpdate(string key, T doc, Func<string, T, T> documentValueFactory) => base.AddOrUpdate(key.ToLower(), doc, documentValueFactory);

        new public bool TryUpdate(string key, T newDoc, T comparisonDoc) => base.TryUpdate(key.ToLower(), newDoc, comparisonDoc);

        new public bool TryGetValue(string key, out T doc) => base.TryGetValue(key.ToLower(), out doc);

        new public T GetOrAdd(string key, T doc) => base.GetOrAdd(key.ToLower(), doc);

        /// <summary>
        /// Keys removed between GetKeys listing them and the lookup fail TryGetValue and are left
        /// out of the copy.
        /// </summary>
        public Dictionary<string, T> ToDictionary()
        {
            var snapshot = new Dictionary<string, T>();
            foreach (var key in GetKeys())
            {
                if (TryGetValue(key, out var value))
                {
                    snapshot[key] = value;
                }
            }

            return snapshot;
        }

        /// <summary>
        /// Matches are collected first and removed afterwards. Removal is by the document's
        /// FileName rather than by the key it is stored under, so only documents whose lowercased
        /// FileName is a key end up in the returned set.
        /// </summary>
        public HashSet<T> RemoveByGuid(HashSet<Guid> guids)
        {
            var removed = new HashSet<T>();

            var usageToRemove = new List<T>();
            foreach (var item in Values)
            {
                if (guids.Contains(item.Guid))
                {
                    usageToRemove.Add(item);
                }
            }

            foreach (var item in usageToRemove)
            {
                if (TryRemove(item.FileName, out var removedItem))
                {
                    removed.Add(removedItem);
                }
            }

            return removed;
        }

        /// <summary>
        /// Enumerating a ConcurrentDictionary takes no lock, so entries changed during the loop may
        /// or may not be seen. Kept entries go into a new dictionary.
        /// </summary>
        public ConcurrentDocumentDictionary<T> FilterDictionary(Func<KeyValuePair<string, T>, bool> filterCondition)
        {
            var result = new ConcurrentDocumentDictionary<T>();
            foreach (var kvp in this)
            {
                if (filterCondition(kvp))
                {
                    result.TryAdd(kvp.Key, kvp.Value);
                }
            }
            return result;
        }
    }
}
