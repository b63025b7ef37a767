/*
 * Event data for a change to one tickmark. Any() builds a Create change with no tickmark and an
 * empty property list.
 */
using QualeZo.Models.Documents;

namespace QualeZo.Models;

public class TickmarkChangedArgs : TickmarkChangedBaseArgs
{
    public ITickmark? Tickmark { get; private set; }

    public TickmarkChangedArgs(ITickmark? tickmark, ItemChange change, string[]? properties = null) : base(change, properties)
    {
        Tickmark = tickmark;
    }

    public static TickmarkChangedArgs Any()
    {
        return new TickmarkChangedArgs(null, ItemChange.Create, null);
    }
}
