/*
 * Search and grouping helpers over sorted arrays and lists. They find the smallest value above a
 * threshold, find an index by an extracted key, and add a value to the first cluster it links to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Utils
{
    public static class AlgorithmUtils
    {
        /// <summary>
        /// Expects arr sorted ascending. It keeps the smallest probed value above value in max and
        /// throws KeyNotFoundException when none is found. Example: [1,3,5,7] with 4 probes 3 (go
        /// right), then 5 (max 5, go left), and ends with left 2 and right 1, so 5 is returned.
        /// </summary>
        public static int BinarySearchNextHighest(int[] arr, int value)
        {
            var max = int.MaxValue;
            int left = 0, right = arr.Length - 1, mid = 0, found = 0;

            if (left == right && arr[left] > value)
            {
                return arr[left];
            }

            while (left < right)
            {
                mid = (left + right) / 2;

                found = arr[mid];

                if (found > value && found < max)
                {
                    max = found;
                }

                if (found <= value)
                {
                    left = mid + 1;
                }
                else
                {
                    right = mid - 1;
                }
            }

            mid = (left + right) / 2;

            found = arr[mid];

            if (left == right && found > value && found < max)
            {
                max = found;
            }

            if (max == int.MaxValue)
            {
                throw new KeyNotFoundException();
            }

            return max;
        }

        /// <summary>
        /// Needs items sorted ascending by the extracted key. Returns -1 when the key is absent;
        /// with duplicate keys, any matching index may be returned.
        /// </summary>
        public static int BinarySearchForIndex<T, U>(List<T> items, U target, Func<T, U> extractionFunc) where U : IComparable<U>
        {
            var index = -1;
            int left = 0, right = items.Count - 1, mid = 0;

            while (left <= right)
            {
                mid = (left + right) / 2;

                var foundItem = items[mid];

                var foundValue = extractionFunc.Invoke(foundItem);

                if (foundValue.Equals(target))
                {
                    index = mid;
                    break;
                }

                if (foundValue.CompareTo(target) < 0)
                {
                    left = mid + 1;
                }
                else
                {
                    right = mid - 1;
                }
            }

            return index;
        }

        /// <summary>
        /// value joins the first cluster that has any member c for which clusterFunc(c, value)
        /// holds. Clusters that value would link to each other are not merged.
        /// </summary>
        public static void ClusterValue<T>(List<List<T>> clusters, T value, Func<T, T, bool> clusterFunc)
        {
            foreach (var cluster in clusters)
            {
                if (cluster.Any(c => clusterFunc.Invoke(c, value)))
                {
                    cluster.Add(value);
                    return;
                }
            }

            clusters.Add(new List<T> { value });
        }
    }
}
