/*
 * Event payload that holds a snapshot list of changed snips and can group them by file name.
 */
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Models.Snips
{
	public class SnipCountChangedArgs
	{
		public List<Snip> ChangedSnips { get; private set; }

		public SnipCountChangedArgs(IEnumerable<Snip> changedSnips)
		{
			ChangedSnips = changedSnips.ToList();
		}

		public bool AnySnipsChanged()
		{
			return ChangedSnips.Count > 0;
		}

		public Dictionary<string, List<Snip>> GetSnipsGroupedByFileName()
		{
			// ToDictionary throws if any snip has a null FileName, because null cannot be a
			// dictionary key.
			return (from snip in ChangedSnips
					group snip by snip.FileName).ToDictionary((IGrouping<string, Snip> group) => group.Key, (IGrouping<string, Snip> group) => group.ToList());
		}
	}
}
