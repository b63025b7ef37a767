/*
 * Adds a KeyValuePair deconstructor, so foreach can unpack key and value. Also adds append helpers
 * for dictionaries of lists that create the list on a key's first use.
 */
using System.Collections.Generic;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class DictionaryExtensions
    {
        internal static void Deconstruct<T, T2>(this KeyValuePair<T, T2> keyValue, out T key, out T2 value)
        {
            key = keyValue.Key;
            value = keyValue.Value;
        }

        internal static void UpsertElement<T, T2>(this IDictionary<T, List<T2>> dict, T key, T2 value)
        {
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, new List<T2>());
            }

            dict[key].Add(value);
        }

        internal static void UpsertElements<T, T2>(this IDictionary<T, List<T2>> dict, T key, IEnumerable<T2> values)
        {
            if (!dict.ContainsKey(key))
            {
                // The first batch for a key is copied into a new list.
                dict.Add(key, new List<T2>(values));
                return;
            }

            dict[key].AddRange(values);
        }
    }
}
