/*
 * Pairs a list of amount cells with the rectangle that bounds them.
 */
using System.Collections.Generic;
using System.Drawing;

namespace QualeZo.Models.TableAnalysis
{
	public struct BoundedCells
	{
		public List<AmountCell> Cells { get; set; }

		public RectangleF BoundingRectangle { get; set; }
	}
}
