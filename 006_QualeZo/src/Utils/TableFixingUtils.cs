using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Utils
{
    /// <summary>
    /// Clean-up of extracted table cells.
    /// </summary>
    public static class TableFixingUtils
    {
        /// <summary>
        /// Trims every cell and drops the rows and columns in which no cell has text; a table with
        /// no text at all is returned as an empty 0x0 table.
        /// </summary>
        public static string[,] CorrectColumnsAndRows(string[,] cells)
        {
            if (cells == null)
            {
                return null;
            }
            int rows = cells.GetLength(0), columns = cells.GetLength(1);
            List<int> keptRows = Enumerable.Range(0, rows).Where(r => Enumerable.Range(0, columns).Any(c => !string.IsNullOrWhiteSpace(cells[r, c]))).ToList();
            List<int> keptColumns = Enumerable.Range(0, columns).Where(c => keptRows.Any(r => !string.IsNullOrWhiteSpace(cells[r, c]))).ToList();
            var corrected = new string[keptRows.Count, keptColumns.Count];
            for (int r = 0; r < keptRows.Count; r++)
            {
                for (int c = 0; c < keptColumns.Count; c++)
                {
                    corrected[r, c] = cells[keptRows[r], keptColumns[c]]?.Trim() ?? string.Empty;
                }
            }
            return corrected;
        }
    }
}
