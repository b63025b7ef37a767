/*
 * Abstracts opening a spreadsheet by path; isEditable chooses read-write over read-only.
 */
using DocumentFormat.OpenXml.Packaging;

namespace IxdeLia.OpenXml.Interfaces;

public interface ISpreadsheetDocumentWrapper
{
	SpreadsheetDocument Open(string path, bool isEditable);
}
