/*
 * Declares path-based workbook operations: reading one named sheet into a 2D array, finding,
 * adding or removing custom XML parts by namespace, and deleting named sheets.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxdeLia.OpenXml.Interfaces;

public interface IOpenXmlOperations
{
	object[,]? GetSpecificSheetData(string filePath, string sheetName);
	XElement? GetSpecificCustomXml(string filePath, string targetNamespace);
	void AddCustomXml(string filePath, XElement customXml);
	void RemoveCustomXml(string filePath, string targetNamespace);
	void RemoveSheetsByName(string filePath, List<string> sheetNames);
}
