/*
 * Base for writable snips that show the subclass's fixed default text until real text replaces it.
 */
using System;

namespace QualeZo.Models.Snips
{
	public abstract class TestOfDetailSnipBase : Snip
	{
		protected abstract string DefaultText { get; }

		public override bool Writable => true;

		private bool useDefaultText = true;

		protected TestOfDetailSnipBase(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2)
			: base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
		{
		}

		public override string CombinedText()
		{
			if (!useDefaultText)
			{
				return base.Text;
			}
			return DefaultText;
		}

		public override void UpdateText(string newValue)
		{
			// The flag reflects Text as it was before this update. While Text was still null, the
			// default stays shown; once Text was set, the next update switches CombinedText to
			// base.Text.
			useDefaultText = base.Text == null;
			base.UpdateText(newValue);
		}
	}
}
