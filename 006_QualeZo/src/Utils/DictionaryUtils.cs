/*
 * Builds dictionaries of lists from a sequence, with one key or key pair per item, passing each
 * item to UpsertElement under its key.
 */
using System.Collections.Generic;

namespace QualeZo.Utils
{
    public static class DictionaryUtils
    {
        public static Dictionary<T, List<U>> CreateDictOfLists<T, U>(IEnumerable<U> list, System.Func<U, T> getKeyFunc)
        {
            var result = new Dictionary<T, List<U>>();

            foreach (var item in list)
            {
                var key = getKeyFunc(item);
                // Items whose key is null are skipped, since Dictionary rejects null keys.
                if (key is not null)
                {
                    result.UpsertElement(key, item);
                }
            }

            return result;
        }

        public static Dictionary<T, Dictionary<U, List<V>>> CreatedNestedDictOfLists<T, U, V>(IEnumerable<V> list, System.Func<V, (T, U)> getKeyFunc)
        {
            var result = new Dictionary<T, Dictionary<U, List<V>>>();

            foreach (var item in list)
            {
                var key = getKeyFunc(item);
                // The inner dictionary for a first-level key is created the first time that key is
                // seen; the second key is then handled by UpsertElement.
                if (!result.ContainsKey(key.Item1))
                {
                    result[key.Item1] = new Dictionary<U, List<V>>();
                }
                result[key.Item1].UpsertElement(key.Item2, item);
            }

            return result;
        }
    }
}
