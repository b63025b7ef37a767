/*
 * A test-of-detail snip that shows V until real text is entered, with a green snip color and fixed
 * cell text and fill colors.
 */
using QualeZo.Models.Snips;
using System;
using System.Drawing;
namespace QualeZo.Models
{
	public class ValidationSnip : TestOfDetailSnipBase
	{
		/// <summary>
		/// The base class's CombinedText returns this while its default-text flag is set.
		/// </summary>
		protected override string DefaultText => "V";

		public ValidationSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2)
			: base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
		{
		}

		public static Color SnipColorStatic()
		{
			return Color.Green;
		}

		public override Color SnipColor()
		{
			return SnipColorStatic();
		}

		public override Color CellTextColor()
		{
			return Color.FromArgb(255, 0, 97, 0);
		}

		public override Color CellInteriorColor()
		{
			return Color.FromArgb(255, 198, 239, 206);
		}
	}
}
