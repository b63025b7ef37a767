/*
 * A result snip that also carries a table's cell grid, header line and separators, and can turn
 * itself into an editable TableSnip.
 */
using IxdeLia.Index.Processor.Models;
using System;
using System.Collections.Generic;

namespace QualeZo.Models.Snips
{
	public class AzureResultTableSnip : AzureResultSnip
	{
		public string[,] CellValues { get; set; }

		public double? HeadersSeparatorCoordinate { get; set; }

		public List<TableSeparator> ColumnSeparators { get; set; } = new List<TableSeparator>();

		public List<TableSeparator> RowSeparators { get; set; } = new List<TableSeparator>();

		public AzureResultTableSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2, string label, float? confidence)
			: base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2, label, confidence)
		{
			Label = label;
		}

		public override Snip ToSnip()
		{
			// The new TableSnip gets a fresh Guid and an empty name. The array and the separator
			// lists are assigned by reference, so both snips share them until one of them is
			// replaced.
			return new TableSnip(Guid.NewGuid(), base.DocumentId, base.FileName, string.Empty, base.PageNumber, base.X1, base.Y1, base.X2, base.Y2)
			{
				CellValues = CellValues,
				HeadersSeparatorCoordinate = HeadersSeparatorCoordinate,
				RowSeparators = RowSeparators,
				ColumnSeparators = ColumnSeparators
			};
		}
	}
}
