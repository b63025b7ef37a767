/*
 * Models an editable table snip: a cell grid, row and column separators, and an optional header
 * line. Members of one group, which may sit on different pages with their own rotation, share
 * column separators by index, so adding or removing a column separator touches every member. Row
 * separators stay per snip. UpdateCells stores the prior grid so that WereHeadersChanged can
 * compare header rows. The GetAll methods pass the members' grids to ArrayUtils.CombineArrays.
 */
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Models
{
	public class TableSnip : Snip
	{
		private const double COLUMN_SEPARATOR_MIN_DISTANCE = 2.0;

		private const double ROW_SEPARATOR_MIN_DISTANCE = 2.0;

		public bool ManualSnip { get; set; } = true;

		public ITableSnipUI UI { get; private set; }

		public double? HeadersSeparatorCoordinate { get; set; }

		public string[,] CellValues { get; set; }

		public string[,] PreviousCellValues { get; private set; }

		public List<TableSeparator> ColumnSeparators { get; set; } = new List<TableSeparator>();

		public List<TableSeparator> RowSeparators { get; set; } = new List<TableSeparator>();

		public float TableXOffset { get; set; }

		public Func<RectangleF, RectangleF> RotationFunc { get; set; }

		public Func<RectangleF, RectangleF> InvRotationFunc { get; set; }

		public override bool Writable => true;

		public TableSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2)
			: base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
		{
		}

		public void SetUI(ITableSnipUI ui)
		{
			UI = ui;
		}

		public void UpdateCells(TableCalculation tableCalculation, string[,] newCells)
		{
			// Keeps the old grid for WereHeadersChanged, then copies the analysis separators into
			// TableSeparator objects, preserving their Removed flags.
			PreviousCellValues = CellValues;
			CellValues = newCells;
			ColumnSeparators = ConvertIndexColumnsToCore(tableCalculation.ColumnSeparators);
			// Header-band rows are dropped using the current HeadersSeparatorCoordinate, so set
			// that value before calling.
			RowSeparators = ConvertNonHeaderIndexRowsToCore(tableCalculation.RowSeparators);
		}

		private List<TableSeparator> ConvertIndexColumnsToCore(List<ITableSeparator> indexColumns)
		{
			return indexColumns.Select((ITableSeparator sep) => new TableSeparator(sep.Coord, sep.Custom)
			{
				Removed = sep.Removed
			}).ToList();
		}

		private List<TableSeparator> ConvertNonHeaderIndexRowsToCore(List<ITableSeparator> indexRows)
		{
			return (from r in indexRows
					where !IsInHeader(r)
					select new TableSeparator(r.Coord, r.Custom)
					{
						Removed = r.Removed
					}).ToList();
		}

		public bool WereHeadersChanged()
		{
			// Without prior cells or a header line, there is nothing to compare.
			if (PreviousCellValues == null || !HasHeaders)
			{
				return false;
			}
			// Only non-blank first-row cells are compared, in order, so [A, empty, B] and [A, B]
			// count as equal.
			List<string> previousHeaders = SelectNonEmptyHeadersFromCells(PreviousCellValues);
			List<string> currentHeaders = SelectNonEmptyHeadersFromCells(CellValues);
			if (previousHeaders.Count != currentHeaders.Count)
			{
				return true;
			}
			for (int i = 0; i < previousHeaders.Count; i++)
			{
				if (previousHeaders[i] != currentHeaders[i])
				{
					return true;
				}
			}
			return false;
		}

		private List<string> SelectNonEmptyHeadersFromCells(string[,] cells)
		{
			List<string> headers = new List<string>();
			for (int i = 0; i < cells.GetLength(1); i++)
			{
				string text = cells[0, i];
				if (!string.IsNullOrWhiteSpace(text))
				{
					headers.Add(text);
				}
			}
			return headers;
		}

		private bool IsInHeader(ITableSeparator rowSeparator)
		{
			if (!HasHeaders)
			{
				return false;
			}
			// Any coordinate under the header line plus 2.0 counts as header. With the header at
			// 100, separators at 40 and 101.5 are dropped and one at 102 is kept.
			return rowSeparator.Coord < HeadersSeparatorCoordinate.Value + 2.0;
		}

		public int AddColumnSeparator(double orientedPosX, Dictionary<int, Func<RectangleF, RectangleF>> rotationFuncsPerPage)
		{
			int insertIndex = -1;
			// Only live separators block a new one. With one at 120, a request at 121 returns -1
			// and nothing is inserted.
			if (ColumnSeparators.Where((TableSeparator sep) => !sep.Removed).Any() && ColumnSeparators.Where((TableSeparator sep) => !sep.Removed).Min((TableSeparator cs) => Math.Abs(orientedPosX - cs.Coord)) < COLUMN_SEPARATOR_MIN_DISTANCE)
			{
				return insertIndex;
			}
			if (ColumnSeparators.Count == 0)
			{
				insertIndex = 0;
			}
			else
			{
				// The index is that of the first separator, removed ones included, at or past the
				// new position. Separators at 50 and 150 with a request at 100 give 1.
				insertIndex = 0;
				while (insertIndex < ColumnSeparators.Count && orientedPosX > ColumnSeparators[insertIndex].Coord)
				{
					insertIndex++;
				}
			}
			// Every group member gets the separator at this index, shifted by its rotated left
			// edge minus this snip's. Lefts of 50 and 80 turn 120 into 150 for the second member.
			// A page missing from the dictionary throws.
			float left = rotationFuncsPerPage[base.PageNumber](ToRectangleF()).Left;
			foreach (TableSnip item in GetAllSnips().Cast<TableSnip>())
			{
				float coord = rotationFuncsPerPage[item.PageNumber](item.ToRectangleF()).Left - left;
				item.ColumnSeparators.Insert(insertIndex, new TableSeparator(orientedPosX + coord, true));
			}
			return insertIndex;
		}

		public void RemoveColumnSeparator(int columnIndex)
		{
			foreach (TableSnip item in GetAllSnips().Cast<TableSnip>())
			{
				// Separators made by analysis are only flagged Removed, which keeps their slot and
				// the group's indexes aligned; hand-added ones are deleted. The same index is used
				// for every member.
				if (!item.ColumnSeparators[columnIndex].Custom)
				{
					item.ColumnSeparators[columnIndex].Removed = true;
				}
				else
				{
					item.ColumnSeparators.RemoveAt(columnIndex);
				}
			}
		}

		/// <summary>
		/// Works like AddColumnSeparator, but for this snip alone and without rotation. With
		/// separators at 10 and 40, a request at 25 goes in at index 1 and one at 41 returns -1.
		/// </summary>
		public int AddRowSeparator(double yLocation)
		{
			int insertIndex = -1;
			if (RowSeparators.Where((TableSeparator sep) => !sep.Removed).Any() && RowSeparators.Where((TableSeparator sep) => !sep.Removed).Min((TableSeparator sep) => Math.Abs(yLocation - sep.Coord)) < ROW_SEPARATOR_MIN_DISTANCE)
			{
				return insertIndex;
			}
			if (RowSeparators.Count == 0)
			{
				insertIndex = 0;
			}
			else
			{
				insertIndex = 0;
				while (insertIndex < RowSeparators.Count && yLocation > RowSeparators[insertIndex].Coord)
				{
					insertIndex++;
				}
			}
			RowSeparators.Insert(insertIndex, new TableSeparator(yLocation, true));
			return insertIndex;
		}

		public void RemoveRowSeparator(int rowIndex)
		{
			if (!RowSeparators[rowIndex].Custom)
			{
				RowSeparators[rowIndex].Removed = true;
			}
			else
			{
				RowSeparators.RemoveAt(rowIndex);
			}
		}

		public void ResetSnipName()
		{
			SnipName = GenerateSnipName();
		}

		/// <summary>
		/// Each member with headers adds its running row offset, which grows by its live row
		/// separators plus 2. A first member with 3 live separators gives 0, and the next member
		/// starts at 5.
		/// </summary>
		public List<int> GetHeadersIndexes()
		{
			List<int> headerIndexes = new List<int>();
			int rowOffset = 0;
			foreach (TableSnip item in GetAllSnips().Cast<TableSnip>())
			{
				if (item.HasHeaders)
				{
					headerIndexes.Add(rowOffset);
				}
				rowOffset += item.RowSeparators.Count((TableSeparator r) => !r.Removed) + 2;
			}
			return headerIndexes;
		}

		public string[,] GetAllCellValues(bool addPageNumberColumn = false)
		{
			// An empty group, or one whose grids are all null or empty, yields a 0x0 array.
			if (!addPageNumberColumn)
			{
				List<string[,]> cellValuesPerSnip = (from tableSnip in GetAllSnips().Cast<TableSnip>()
										select tableSnip.CellValues).ToList();
				if (!cellValuesPerSnip.Any() || cellValuesPerSnip.All((string[,] x) => x == null || x.Length == 0))
				{
					return new string[0, 0];
				}
				return ArrayUtils.CombineArrays(cellValuesPerSnip);
			}
			List<string[,]> cellValuesWithPage = new List<string[,]>();
			foreach (TableSnip item in GetAllSnips().Cast<TableSnip>())
			{
				if (item.CellValues != null)
				{
					string[,] cellValues = item.CellValues;
					// Each grid is shifted right by one column. Only the first row's new cell gets
					// the page label, the other new cells stay null, and members without cells are
					// skipped.
					string[,] cellsWithPage = new string[cellValues.GetLength(0), cellValues.GetLength(1) + 1];
					for (int i = 0; i < cellValues.GetLength(0); i++)
					{
						for (int j = 0; j < cellValues.GetLength(1); j++)
						{
							cellsWithPage[i, j + 1] = cellValues[i, j];
						}
					}
					if (cellsWithPage.GetLength(0) > 0)
					{
						cellsWithPage[0, 0] = $"Page: {item.PageNumber}";
					}
					cellValuesWithPage.Add(cellsWithPage);
				}
			}
			return ArrayUtils.CombineArrays(cellValuesWithPage);
		}

		public string[,] GetAllPreviousCellValues()
		{
			return ArrayUtils.CombineArrays(GetAllSnips().Cast<TableSnip>().Select((TableSnip tableSnip) => tableSnip.PreviousCellValues));
		}

		public void TryUpdateSnipGroupCoordinates(float x1, float y1, float x2, float y2)
		{
			float newWidth = x2 - x1;
			float currentWidth = X2 - X1;
			if (currentWidth != newWidth)
			{
				foreach (TableSnip item in GetAllSnips().Cast<TableSnip>())
				{
					item.X2 = item.X1 + currentWidth;
				}
			}
		}

		public override string CombinedText()
		{
			return base.Text;
		}

		public override Color SnipColor()
		{
			return Color.FromArgb(255, 231, 214, 231);
		}

		public override Color SnipBorderColor()
		{
			return Color.Purple;
		}

		public override Color CellTextColor()
		{
			return Color.Black;
		}

		public override Color CellInteriorColor()
		{
			return Color.FromArgb(255, 231, 214, 231);
		}

		public void RemoveHeader()
		{
			float x = 0f;
			double? headersSeparatorCoordinate = HeadersSeparatorCoordinate;
			// Maps the header line back through InvRotationFunc, makes its Top the new Y2 and
			// clears the header. This throws if there is no header or if InvRotationFunc is null.
			RectangleF rotRectangle = new RectangleF(new System.Drawing.PointF(x, (float)headersSeparatorCoordinate.Value), new System.Drawing.SizeF(0f, 0f));
			RectangleF rectangleF = InvRotationFunc(rotRectangle);
			Y2 = rectangleF.Top;
			headersSeparatorCoordinate = default(double?);
			HeadersSeparatorCoordinate = headersSeparatorCoordinate;
		}

		public List<TableSeparator> GetRowAndHeaderSeparators()
		{
			// The list is copied, so adding the header does not change RowSeparators itself. The
			// header separator is appended last, not in coordinate order, and is marked custom.
			List<TableSeparator> separators = new List<TableSeparator>(RowSeparators ?? new List<TableSeparator>());
			if (HasHeaders)
			{
				TableSeparator item = new TableSeparator(HeadersSeparatorCoordinate.Value, true);
				separators.Add(item);
			}
			return separators;
		}

		public bool HasHeaders => HeadersSeparatorCoordinate.HasValue;
	}
}
