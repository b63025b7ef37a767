/*
 * Small helpers for the one-based arrays, column letters, timestamps and row bounds used by the
 * storage sheet readers.
 */
using IxdeLia.Domain.Models.DataStorage;
using System;

namespace IxdeLia.Storage.Sheets
{
    public static class StorageSheetsHelper
    {
        private static int MAX_EXCEL_COLS = 16384;

        /// <summary>
        /// Builds a rows-by-columns array whose indices both start at 1, matching the [row, column]
        /// indexing used by the sheet readers.
        /// </summary>
        public static object[,] OneBased2DArray(int rows, int columns)
        {
            var lbaBounds = new int[] { 1, 1 };
            var lengthBounds = new int[] { rows, columns };
            return (object[,])Array.CreateInstance(typeof(object), lengthBounds, lbaBounds);
        }

        /// <summary>
        /// Converts a zero-based column number into column letters: 0 is A, 25 is Z and 26 is AA.
        /// Example for 27: 27 % 26 = 1 gives B, 27 - 1 = 26, then 26 / 26 - 1 = 0 gives A, so AB.
        /// Numbers above 16383 throw.
        /// </summary>
        public static string ColumnNumberToColumnName(int columnNumber)
        {
            if (columnNumber > MAX_EXCEL_COLS - 1)
            {
                throw new ArgumentOutOfRangeException(
                  "columnNumber",
                  columnNumber,
                  $"Column number must be less than {MAX_EXCEL_COLS}");
            }

            var szRet = "";

            while (true)
            {
                szRet = (char)('A' + columnNumber % 26) + szRet;
                columnNumber -= columnNumber % 26;

                if (columnNumber <= 0)
                {
                    break;
                }

                columnNumber = columnNumber / 26 - 1;
            }

            return szRet;
        }

        /// <summary>
        /// Current time as Unix milliseconds.
        /// </summary>
        public static long GetTimeStamp()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        public static int GetLastRowWithinBoundsForUser(object[,] worksheetData, User user, out bool lastRowWithinBounds)
        {
            // Rows are one-based, so GetLength(0) + 1 is one past the last row, an exclusive
            // bound. Data starts on row 2, so 2 + Revision is the exclusive end. Example: with 10
            // rows and revision 12, 14 > 11, so the end is clamped to 11 and the flag is false.
            var lastRowIndex = worksheetData.GetLength(0) + 1;
            var lastRow = 2 + user.Revision;
            lastRowWithinBounds = lastRow <= lastRowIndex;

            if (!lastRowWithinBounds)
            {
                lastRow = lastRowIndex;
            }

            return lastRow;
        }
    }
}
