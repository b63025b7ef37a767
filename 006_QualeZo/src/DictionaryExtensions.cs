/*
 * Helpers for dictionaries that map a key to a list: the upserts create an empty list for a
 * missing key and then append, FilterIndexes prunes lists in place, and the rest build new
 * dictionaries. The ConcurrentDictionary overloads lock on the dictionary object itself.
 */
using IxdeLia.Index.Processor.Models;

namespace QualeZo
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    public static class DictionaryExtensions
    {
        public static void Deconstruct<T, T2>(this KeyValuePair<T, T2> keyValue, out T key, out T2 value)
        {
            key = keyValue.Key;
            value = keyValue.Value;
        }

        public static void UpsertElement<T, T2>(this Dictionary<T, List<T2>> dict, T key, T2 value)
        {
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, new List<T2>());
            }

            dict[key].Add(value);
        }
        
        public static void UpsertElement<T, T2>(this IDictionary<T, List<T2>> dict, T key, T2 value)
        {
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, new List<T2>());
            }

            dict[key].Add(value);
        }

        public static void UpsertElement<T, T2>(this ConcurrentDictionary<T, List<T2>> dict, T key, T2 value)
        {
            // The lock makes the key check, the add and the List.Add one step for callers that
            // also lock this dictionary, since List itself is not thread-safe.
            lock (dict)
            {
                if (!dict.ContainsKey(key))
                {
                    dict.TryAdd(key, new List<T2>());
                }

                dict[key].Add(value);
            }
        }

        public static void UpsertRange<T, T2>(this Dictionary<T, List<T2>> dict, T key, IEnumerable<T2> values)
        {
            // A null range returns early, so no empty list is created for the key.
            if (values == null) return;

            if (!dict.ContainsKey(key))
            {
                dict.Add(key, new List<T2>());
            }

            dict[key].AddRange(values);
        }
        
        public static void UpsertRange<T, T2>(this IDictionary<T, List<T2>> dict, T key, IEnumerable<T2> values)
        {
            if (values == null) return;

            if (!dict.ContainsKey(key))
            {
                dict.Add(key, new List<T2>());
            }

            dict[key].AddRange(values);
        }

        public static void UpsertRange<T, T2>(this ConcurrentDictionary<T, List<T2>> dict, T key, IEnumerable<T2> values)
        {
            if (values == null) return;

            lock (dict)
            {
                if (!dict.ContainsKey(key))
                {
                    dict.TryAdd(key, new List<T2>());
                }

                dict[key].AddRange(values);
            }
        }

        public static void FilterIndexes<T>(this Dictionary<T, List<IndexedLocation>> dict, System.Func<IndexedLocation, bool> predicate)
        {
            // Keys are copied first because removing or replacing entries while enumerating Keys
            // would throw.
            foreach (T key in dict.Keys.ToList())
            {
                var indexValues = dict[key].Where(predicate).ToList();
                // A key whose locations all fail the predicate is removed rather than left with an
                // empty list.
                if (!indexValues.Any())
                {
                    dict.Remove(key);
                    continue;
                }

                // Only a list that lost items is replaced: 3 locations with 1 rejected become a
                // new list of 2, while 3 of 3 kept leaves the original list object.
                if (indexValues.Count() != dict[key].Count())
                {
                    dict[key] = indexValues;
                }
            }
        }
        
        /// <summary>
        /// Values become keys, so duplicate values make ToDictionary throw.
        /// </summary>
        public static Dictionary<U, T> Invert<T, U>(this Dictionary<T, U> dict)
        {
            return dict.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
        }

        public static Dictionary<TKey, List<TCastedValue>> CastValues<TKey, TValue, TCastedValue>(this Dictionary<TKey, List<TValue>> dict)
        {
            return dict.Select(kvp => new KeyValuePair<TKey, List<TCastedValue>>(kvp.Key, kvp.Value.Cast<TCastedValue>().ToList()))
                        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        public static Dictionary<TKey, TCastedValue> CastValue<TKey, TValue, TCastedValue>(this Dictionary<TKey, TValue> dict)
        {
            // Boxing through object lets the cast compile for any generic pair; a value that is
            // not a TCastedValue throws InvalidCastException at run time.
            return dict.ToDictionary(kvp => kvp.Key, kvp => (TCastedValue)(object)kvp.Value);
        }
    }
}
