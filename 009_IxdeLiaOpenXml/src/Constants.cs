/*
 * Lists the two workbook file extensions, .xlsx and .xlsm, as an immutable array.
 */
using System.Collections.Immutable;

namespace IxdeLia.OpenXml;

public class Constants
{
	public static readonly ImmutableArray<string> OpenXmlFileExtensions = ImmutableArray.Create(".xlsx", ".xlsm");
}
