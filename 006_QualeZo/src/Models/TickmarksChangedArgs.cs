/*
 * Event data for one change applied to several tickmarks at once. It carries the given list, the
 * change kind and the changed properties.
 */
using QualeZo.Models.Documents;
using System.Collections.Generic;

namespace QualeZo.Models;

public class TickmarksChangedArgs : TickmarkChangedBaseArgs
{
    public List<ITickmark> Tickmarks
    {
        get;
        private set;
    }

    public TickmarksChangedArgs(List<ITickmark> tickmarks, ItemChange change, string[]? properties = null) : base(change, properties)
    {
        Tickmarks = tickmarks;
    }
}
