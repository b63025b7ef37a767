/*
 * Opens a spreadsheet package by passing the path and editable flag straight to the Open XML SDK.
 */
using IxdeLia.OpenXml.Interfaces;
using DocumentFormat.OpenXml.Packaging;

namespace IxdeLia.OpenXml.Implementations;

public class SpreadsheetDocumentWrapper : ISpreadsheetDocumentWrapper
{
	public SpreadsheetDocument Open(string path, bool isEditable)
	{
		return SpreadsheetDocument.Open(path, isEditable);
	}
}
