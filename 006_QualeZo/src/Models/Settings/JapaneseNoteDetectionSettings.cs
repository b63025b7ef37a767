/*
 * Holds options for note detection in Japanese documents: two character edit limits, header text
 * markers, an on/off switch and start/end label pairs. Each option has a default value.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace QualeZo.Models.Settings
{
	public class JapaneseNoteDetectionSettings
	{
		public int MaxCharacterEditAllowed { get; set; } = 3;

		public int MaxCharacterEditInLabelMatchingAllowed { get; set; } = 2;

		/// <summary>
		/// Unlike the other members, this is a readonly field that is built once per instance and
		/// has no setter.
		/// </summary>
		public readonly Regex JapaneseUnicodeCharacters = new Regex("[\u3040-ヿ]|[ｦ-ﾟ]&[※]&[【注意事項】]");

		public string NoteSectionHeaderPostfix { get; set; } = "関係";

		public string ConsolidatedNotesHeader { get; set; } = "財務諸表等";

		public bool IsJapaneseNoteEnabled { get; set; } = true;

		public List<TableLabel> TableLabelIdentifier { get; set; } = new List<TableLabel>();
	}
}
