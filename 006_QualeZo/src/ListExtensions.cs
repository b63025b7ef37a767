/*
 * LINQ-style helpers over sequences: duplicate removal, grouping by a caller-supplied test, and
 * Without filters by equality or by a projected value. The IEnumerable overloads are lazy; the
 * List overloads call them and materialize a new list, leaving the input list unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace QualeZo
{
    public static class ListExtensions
    {
        /// <summary>
        /// A null comparer makes HashSet use the default equality comparer.
        /// </summary>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer = null)
        {
            return new HashSet<T>(source, comparer);
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // HashSet.Add returns false for a key already seen, so only the first element per
                // key is yielded, in source order; keys 1, 2, 1 yield the first and second
                // elements.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
        
        public delegate bool BelongsToGroup<T>(T item, List<T> group);
        public static List<List<T>> GroupIntoLists<T>(this IEnumerable<T> toGroup, BelongsToGroup<T> belongs)
        {
            var groupedList = new List<List<T>>();

            foreach (var item in toGroup)
            {
                // Groups are tested in creation order and the item joins the first that belongs
                // accepts, else starts a new one; with belongs comparing parity against group[0],
                // input 1, 2, 3 gives [1, 3] and [2].
                var matchingSublist = groupedList.FirstOrDefault(currentGroup => belongs(item, currentGroup));

                if (matchingSublist == null)
                {
                    matchingSublist = new List<T>();
                    groupedList.Add(matchingSublist);
                }

                matchingSublist.Add(item);
            }

            return groupedList;
        }

        public static IEnumerable<T> Without<T>(this IEnumerable<T> collection, T itemToExclude)
        {
            return collection.Where(item => !EqualityComparer<T>.Default.Equals(item, itemToExclude));
        }

        public static List<T> Without<T>(this List<T> list, T itemToExclude)
        {
            return ((IEnumerable<T>)list).Without(itemToExclude).ToList();
        }

        public static IEnumerable<T> Without<T>(this IEnumerable<T> collection, IEnumerable<T> itemsToExclude)
        {
            // The exclusion sequence is enumerated again for every item checked.
            return collection.Where(item => itemsToExclude.Any(itemToExclude => EqualityComparer<T>.Default.Equals(item, itemToExclude)) == false);
        }

        public static List<T> Without<T>(this List<T> list, IEnumerable<T> itemsToExclude)
        {
            return ((IEnumerable<T>)list).Without(itemsToExclude).ToList();
        }

        public static IEnumerable<T> Without<T, T2>(this IEnumerable<T> collection, System.Func<T, T2> propertyFunc, T2 value)
        {
            return collection.Where(item => EqualityComparer<T2>.Default.Equals(propertyFunc(item), value) == false);
        }

        public static List<T> Without<T, T2>(this List<T> list, System.Func<T, T2> propertyFunc, T2 value)
        {
            return ((IEnumerable<T>)list).Without(propertyFunc, value).ToList();
        }

        public static List<List<U>> CastNested<T, U>(this List<List<T>> data)
        {
            return data.Select(t => t.Cast<U>().ToList()).ToList();
        }
    }
}
