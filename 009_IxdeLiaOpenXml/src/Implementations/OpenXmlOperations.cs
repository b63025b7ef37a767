using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.OpenXml.Interfaces;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace IxdeLia.OpenXml.Implementations;

/// <summary>
/// Each public method opens the workbook itself and disposes it before returning, so calls share no
/// open document.
/// </summary>
public class OpenXmlOperations : IOpenXmlOperations
{
	private ISpreadsheetDocumentWrapper SpreadsheetDocumentWrapper { get; }

	public OpenXmlOperations(ISpreadsheetDocumentWrapper spreadsheetDocumentWrapper)
	{
		SpreadsheetDocumentWrapper = spreadsheetDocumentWrapper;
	}

	/// <summary>
	/// Returns a grid indexed from 1, so the first cell is [1, 1]; returns null when the sheet is
	/// absent or has no rows.
	/// </summary>
	public object[,]? GetSpecificSheetData(string filePath, string sheetName)
	{
		object[,]? spreadsheetData;

		// Open the document (read-only style)
		using (var spreadsheetDocument = SpreadsheetDocumentWrapper.Open(filePath, false))
		{
			var workbookPart = spreadsheetDocument.WorkbookPart;

			// Get the sheet by name
			var sheet = GetSheetByName(workbookPart, sheetName);
			if (sheet is null)
			{
				return null;
			}

			// Get the worksheet part and the sheet data
			var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
			// Throws if the worksheet has no SheetData element.
			var sheetData = worksheetPart.Worksheet.Elements<SheetData>().First();

			// Determine number of rows
			var numberOfRows = sheetData.Elements<Row>().Count();
			if (numberOfRows <= 0)
			{
				return null;
			}

			// Determine number of columns based on the first row
			var numberOfColumns = sheetData.Elements<Row>().First().Elements<Cell>().Count();

			// Create a 2D array with dimensions [numberOfRows, numberOfColumns]
			// Using a lower bound of 1 in both dimensions
			spreadsheetData = (object[,])Array.CreateInstance(typeof(object),
				[numberOfRows, numberOfColumns],
				[1, 1]
			);

			// Populate the array
			for (var i = 0; i < numberOfRows; i++)
			{
				// ElementAt rescans the rows on each pass, so reading grows with the square of the
				// row count.
				var row = sheetData.Elements<Row>().ElementAt(i);

				var column = 0;
				foreach (var cell in row.Elements<Cell>())
				{
					// Excel writes no empty cells, so each cell goes to the column of its reference;
					// a cell without one follows the previous cell. Columns past the width are dropped.
					column = cell.CellReference?.Value is { } reference ? ColumnNumber(reference) : column + 1;
					if (column <= numberOfColumns)
					{
						spreadsheetData[i + 1, column] = GetCellValue(workbookPart, cell);
					}
				}
			}
		}

		return spreadsheetData;
	}

	public XElement? GetSpecificCustomXml(string filePath, string targetNamespace)
	{
		// Open the spreadsheet as read-only.
		using var spreadsheetDocument = SpreadsheetDocumentWrapper.Open(filePath, false);

		// A part that cannot be read only matters if no part matches; a match found after it still
		// returns normally.
		var isCustomXmlCorrupted = false;

		// Iterate over each custom XML part in the workbook.
		foreach (var customXmlPart in spreadsheetDocument.WorkbookPart.CustomXmlParts)
		{
			try
			{
				// Read the XML from the stream.
				using StreamReader reader = new(customXmlPart.GetStream());
				var xmlElement = XElement.Load(reader);

				// Check if the XML element's namespace matches the target.
				if (XNamespace.Get(targetNamespace).Equals(xmlElement.Name.Namespace))
				{
					// Return the found XML element.
					return xmlElement;
				}
			}
			catch (Exception)
			{
				// Remember that a part could not be read or parsed.
				isCustomXmlCorrupted = true;
			}
		}

		// Throws only when nothing matched and at least one part failed to load.
		if (isCustomXmlCorrupted)
		{
			throw new InvalidOperationException("IxdeLia Xml could be corrupted.");
		}

		// No matching custom XML part was found, return null.
		return null;
	}


	public void AddCustomXml(string filePath, XElement customXml)
	{
		// Open the spreadsheet in read-write mode
		using var spreadsheetDocument = SpreadsheetDocumentWrapper.Open(filePath, true);

		// The new part is added even if a part with the same namespace exists, so repeated calls
		// leave duplicates.
		var customXmlPart = spreadsheetDocument.WorkbookPart?.AddCustomXmlPart(CustomXmlPartType.CustomXml);

		if (customXmlPart is not null)
		{
			using StreamWriter writer = new(customXmlPart.GetStream());
			writer.Write(customXml.ToString());
		}
	}

	public void RemoveCustomXml(string filePath, string targetNamespace)
	{
		// Open the spreadsheet in read-write mode
		using var spreadsheetDocument = SpreadsheetDocumentWrapper.Open(filePath, true);

		CustomXmlPart? customXmlPartToRemove = null;

		// Search through all custom XML parts to find one with a matching root namespace.
		foreach (var customXmlPart in spreadsheetDocument.WorkbookPart.CustomXmlParts)
		{
			try
			{
				using StreamReader reader = new(customXmlPart.GetStream());
				var xmlElement = XElement.Load(reader);

				// Compare the XML element's namespace with the target namespace.
				if (XNamespace.Get(targetNamespace).Equals(xmlElement.Name.Namespace))
				{
					// Later matches overwrite earlier ones, so only the last matching part is
					// deleted.
					customXmlPartToRemove = customXmlPart;
				}
			}
			catch
			{
				// Ignore any parts that cannot be parsed.
			}
		}

		// If a matching custom XML part was found, delete it.
		if (customXmlPartToRemove is not null)
		{
			spreadsheetDocument.WorkbookPart.DeletePart(customXmlPartToRemove);
		}
	}

	public void RemoveSheetsByName(string filePath, List<string> sheetNames)
	{
		using var spreadsheetDocument = SpreadsheetDocumentWrapper.Open(filePath, true);

		var workbookPart = spreadsheetDocument.WorkbookPart;

		foreach (var sheetName in sheetNames)
		{
			var sheetObject = GetSheetByName(workbookPart, sheetName);
			// Removes the sheet entry and its worksheet part; names not found are skipped.
			if (sheetObject?.Id?.Value is string partId)
			{
				workbookPart.DeletePart(partId);
			}
			sheetObject?.Remove();
		}
	}

	private static string GetCellValue(OpenXmlPartContainer workbookPart, CellType cell)
	{
		var value = cell.CellValue;
		if (String.IsNullOrEmpty(value?.Text))
		{
			return string.Empty;
		}

		// For shared strings the cell text is an index into the shared string table, e.g. "3"
		// selects the fourth item.
		if (cell.DataType is not null && cell.DataType == CellValues.SharedString)
		{
			var sharedStringTable = workbookPart.GetPartsOfType<SharedStringTablePart>().First().SharedStringTable;

			var sharedStringId = int.Parse(value.Text);
			// An index outside the table throws ArgumentOutOfRangeException.
			var sharedStringItem = sharedStringTable.ChildElements[sharedStringId];

			return sharedStringItem.InnerText;
		}

		return value.Text;
	}

	/// <summary>
	/// The 1-based column of a cell reference, e.g. "E7" gives 5 and "AA1" gives 27.
	/// </summary>
	private static int ColumnNumber(string cellReference) =>
		cellReference.TakeWhile(char.IsLetter).Aggregate(0, (number, letter) => number * 26 + char.ToUpperInvariant(letter) - 'A' + 1);

	private static Sheet? GetSheetByName(WorkbookPart? workbookPart, string sheetName)
	{
		// Find the sheet with the supplied name
		var sheet = workbookPart?.Workbook.Descendants<Sheet>().FirstOrDefault(currentSheet => (string)currentSheet.Name == sheetName);

		if (sheet == null)
		{
			return null;
		}

		// Get the relationship ID of the sheet
		if (sheet.Id == null)
		{
			return null;
		}

		return sheet;
	}
}
