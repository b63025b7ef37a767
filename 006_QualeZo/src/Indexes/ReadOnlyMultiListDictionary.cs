/*
 * Presents many per-owner dictionaries as one read-only dictionary keyed by the inner key. Owners
 * are attached and detached whole through AddDictionary and RemoveDictionary. Every read scans all
 * inner dictionaries, so its cost grows with the number of owners. The standard IDictionary
 * mutators and CopyTo throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Indexes
{
    /// <summary> A dictionary of dictionaries to store indices per document </summary>
    public class ReadOnlyMultiListDictionary<TSuperKey, TSubKey, TValue> : IDictionary<TSubKey, List<TValue>>
    {
        //Outer dictionary = Document, Inner dictionary = Index
        private readonly ConcurrentDictionary<TSuperKey, Dictionary<TSubKey, List<TValue>>> dictionaries = new ConcurrentDictionary<TSuperKey, Dictionary<TSubKey, List<TValue>>>();

        /// <summary> Get the values of all entries with the same subkey </summary>
        public List<TValue> this[TSubKey key]
        {
            // For example, if document A maps 5 to [a1] and document B maps 5 to [b1, b2], the
            // result holds a1, b1 and b2 in a new list. Their order follows the outer concurrent
            // dictionary's enumeration, which is not guaranteed. Changing that list does not
            // change the stored lists.
            get
            {
                //Get all dictionaries with the given key
                IEnumerable<Dictionary<TSubKey, List<TValue>>> matched = dictionaries.Values.Where(dict => dict.ContainsKey(key));

                //If none are found, throw exception (which is the same behaviour as standard dictionary)
                if (!matched.Any())
                    throw new KeyNotFoundException();

                //Otherwise pick the values of the found dictionaries and combine them together in a new list
                return matched.SelectMany(dict => dict[key]).ToList();
            }
            set
            {
                //Adding is restricted to prevent accidents
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Counts distinct inner keys, not owners, so in the example above, where both documents
        /// hold key 5, the count is 1.
        /// </summary>
        public int Count => Keys.Count;

        public bool IsReadOnly => true;

        public ICollection<TSubKey> Keys => GetKeys();

        private ICollection<TSubKey> GetKeys()
        {
            return dictionaries.Values.SelectMany(dict => dict.Keys).Distinct().ToList();
        }

        /// <summary>
        /// Yields one list per inner entry without merging by key, so in that example it holds two
        /// lists while Keys holds one key.
        /// </summary>
        public ICollection<List<TValue>> Values => GetValues();

        private ICollection<List<TValue>> GetValues()
        {
            return dictionaries.Values.SelectMany(dict => dict.Values).ToList();
        }

        /// <summary>
        /// Returns false and keeps the existing dictionary when the owner is already present. The
        /// dictionary is stored by reference.
        /// </summary>
        public bool AddDictionary(TSuperKey key, Dictionary<TSubKey, List<TValue>> dictionary)
        {
            return dictionaries.TryAdd(key, dictionary);
        }

        public bool RemoveDictionary(TSuperKey key, out Dictionary<TSubKey, List<TValue>> dictionary)
        {
            return dictionaries.TryRemove(key, out dictionary);
        }

        public void Clear()
        {
            dictionaries.Clear();
        }

        public bool ContainsKey(TSubKey key)
        {
            return dictionaries.Values.Any(dict => dict.ContainsKey(key));
        }

        public void CopyTo(KeyValuePair<TSubKey, List<TValue>>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enumerates raw pairs from each inner dictionary, so a key held by several owners appears
        /// several times, unlike the merged result of the indexer.
        /// </summary>
        public IEnumerator<KeyValuePair<TSubKey, List<TValue>>> GetEnumerator()
        {
            return dictionaries.Values.SelectMany(d => d).GetEnumerator();
        }

        /// <summary>
        /// Relies on the indexer throwing KeyNotFoundException when no owner holds the key.
        /// </summary>
        public bool TryGetValue(TSubKey key, out List<TValue> value)
        {
            try
            {
                value = this[key];
                return true;
            }
            catch (KeyNotFoundException)
            {
                value = null;
                return false;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Remove(KeyValuePair<TSubKey, List<TValue>> item)
        {
            throw new NotSupportedException();
        }

        public bool Remove(TSubKey key)
        {
            throw new NotSupportedException();
        }

        public void Add(KeyValuePair<TSubKey, List<TValue>> item)
        {
            throw new NotSupportedException();
        }

        public void Add(TSubKey key, List<TValue> value)
        {
            throw new NotSupportedException();
        }

        public bool Contains(KeyValuePair<TSubKey, List<TValue>> item)
        {
            throw new NotSupportedException();
        }
    }
}
