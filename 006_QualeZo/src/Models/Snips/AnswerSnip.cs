/*
 * A writable snip that holds an AI answer together with its question, reference text, explanation
 * and run details. AiSnipState drives both the state checks and the cell colors: approved answers
 * get a tinted text and fill, pending ones a separate fill, and all others a white fill.
 * CombinedText merges the texts of the AnswerSnips in this snip's group.
 */
using IxdeLia.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Models.Snips
{
	public class AnswerSnip : Snip
	{
		public override bool Writable => true;

		public string AiInsightId { get; set; }

		public string AiAnswer { get; set; }

		public string AiReferenceText { get; set; }

		public string AiQuestion { get; set; }

		public string AiExplanation { get; set; }

		public AISnipState AiSnipState { get; set; }

		public DocuMineRunMode AiMode { get; set; }

		public string DocuMineRunId { get; set; }

		public int DocuMineRunQuestionIndex { get; set; }

		public int DocuMineRunDocumentIndex { get; set; }

		public AnswerSnip(Guid guid, Guid documentId, string fileName, string snipName, int pageNumber, float x1, float y1, float x2, float y2)
			: base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
		{
		}

		public static Color SnipColorStatic()
		{
			return ColorTranslator.FromHtml("#CE53D1");
		}

		public override Color SnipColor()
		{
			return SnipColorStatic();
		}

		public override Color CellTextColor()
		{
			if (IsApproved())
			{
				return ColorTranslator.FromHtml("#522154");
			}
			return Color.Black;
		}

		public override Color CellInteriorColor()
		{
			if (IsApproved())
			{
				return ColorTranslator.FromHtml("#F5DDF6");
			}
			if (IsPending())
			{
				return ColorTranslator.FromHtml("#EEEEEE");
			}
			return Color.White;
		}

		public override bool HasDynamicCellStyling()
		{
			return true;
		}

		public override string CombinedText()
		{
			// This calls the filtered GetAllSnips below, so group members of other snip types are
			// ignored.
			List<AnswerSnip> allSnips = GetAllSnips();
			HashSet<string> hashSet = new HashSet<string>((from Snip sub in allSnips
														   select sub.LocalizedText ?? sub.Text).ToList());
			// If all members give the same text, say 10 on two members, this snip's own Text is
			// returned, falling back to LocalizedText, instead of "10 | 10".
			if (hashSet.Count == 1)
			{
				return base.Text ?? LocalizedText;
			}
			if (allSnips.Count > 1)
			{
				return string.Join(" | ", from Snip sub in allSnips
										  select sub.LocalizedText ?? sub.Text);
			}
			// Only an empty group reaches this line, because a single member always gives a set of
			// one, so the result is an empty string.
			return string.Join(" | ", from Snip sub in allSnips
									  select sub.Text);
		}

		public bool IsPending()
		{
			return AiSnipState == AISnipState.Pending;
		}

		public bool IsApproved()
		{
			return AiSnipState == AISnipState.Approved;
		}

		public bool IsRejected()
		{
			return AiSnipState == AISnipState.Rejected;
		}

		public bool IsNoAnswer()
		{
			return AiSnipState == AISnipState.NoAnswer;
		}

		/// <summary>
		/// Only rejected and no-answer snips may be overwritten.
		/// </summary>
		public bool IsOverwritable()
		{
			if (!IsRejected())
			{
				return IsNoAnswer();
			}
			return true;
		}

		/// <summary>
		/// This hides the base method with new, so callers that hold a Snip reference get the
		/// unfiltered base list.
		/// </summary>
		public new List<AnswerSnip> GetAllSnips()
		{
			return base.GetAllSnips().OfType<AnswerSnip>().ToList();
		}
	}
}
