/*
 * Reads from the active worksheet: a single cell by column and row, whether a range is empty, cell
 * groups for an address, the current selection and the active cell. It also validates a range
 * formula, returning validity and a message, and selects the range a formula names.
 */
using System.Collections.Generic;
using QualeZo.DocumentMatching;

namespace QualeZo.Interfaces
{
    public interface IWorksheetReader
    {
        string ReadCellFromActiveSheet(string column, int row);
        bool RangeIsEmptyOnActiveSheet(CellLocation start, CellLocation end);
        IEnumerable<CellLocationGroup> GetCellLocationsFromAddress(string address);
        (bool isValid, string errorMessage) IsValidCellRangeFormula(string formula);
        void SelectCellRangeFromFormula(string cellRangeFormula);
        string GetCurrentlySelectedCellRange();
        string GetActiveCellAddress();
    }
}
