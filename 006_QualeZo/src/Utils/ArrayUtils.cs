/*
 * Stacks two-dimensional string arrays vertically into one array, and can find the column count
 * most of them share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Utils
{
    public static class ArrayUtils
    {
        /// <summary>
        /// Array.Copy treats both arrays as flat row-major runs, so each block lands below the
        /// previous one only when its column count equals the first array's. An empty input makes
        /// First throw.
        /// </summary>
        public static string[,] CombineArrays(IEnumerable<string[,]> sourceArrays)
        {
            var rows = sourceArrays.Sum(array => array.GetLength(0));

            var columns = sourceArrays.First().GetLength(1);
            var result = new string[rows, columns];

            var copyIndex = 0;
            foreach (var array in sourceArrays)
            {
                var size = array.GetLength(0) * array.GetLength(1);
                Array.Copy(array, 0, result, copyIndex, size);
                copyIndex += size;
            }

            return result;
        }

        private static int FindMostCommonColumnSizeArray(IEnumerable<string[,]> sourceArrays)
        {
            return sourceArrays
                .Select(array => array.GetLength(1))
                .GroupBy(size => size, size => size)
                .OrderByDescending(group => group.Count())
                .First()
                .Key;
        }
    }
}
