/*
 * A writable plain-text snip with a fixed blue snip color and fixed cell colors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Models
{
	public class TextSnip : Snip
	{
		public override bool Writable => true;

		public TextSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2)
			: base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
		{
		}

		public static Color SnipColorStatic()
		{
			return Color.Blue;
		}

		public override Color SnipColor()
		{
			return SnipColorStatic();
		}

		public override Color CellTextColor()
		{
			return Color.FromArgb(255, 63, 63, 118);
		}

		public override Color CellInteriorColor()
		{
			return Color.FromArgb(255, 217, 225, 242);
		}

		public override string CombinedText()
		{
			List<Snip> allSnips = GetAllSnips();
			// Each group member's LocalizedText, or its Text when that is null, goes into a set to
			// check whether the members differ.
			HashSet<string> hashSet = new HashSet<string>((from Snip sub in allSnips
														   select sub.LocalizedText ?? sub.Text).ToList());
			// Identical texts collapse to this snip's own Text, falling back to LocalizedText.
			// Differing texts from several members are joined, as in "A | B".
			if (hashSet.Count == 1)
			{
				return base.Text ?? LocalizedText;
			}
			if (allSnips.Count > 1)
			{
				return string.Join(" | ", from Snip sub in allSnips
										  select sub.LocalizedText ?? sub.Text);
			}
			// Only an empty group reaches this line, so the result is an empty string.
			return string.Join(" | ", from Snip sub in allSnips
									  select sub.Text);
		}
	}
}
