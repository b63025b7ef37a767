/*
 * Table output columns that share a header. StringOutputColumn holds text values and
 * SnipOutputColumn holds Snip values.
 */
using System.Collections.Generic;

namespace QualeZo.Models.Output
{
    /// <summary>
    /// The shared abstract base lets one list hold both kinds of column.
    /// </summary>
    public abstract class OutputColumn
    {
        public string Header { get; set; }
    }

    public class StringOutputColumn : OutputColumn
    {
        /// <summary>
        /// The private setter stops the list being replaced, but it can still be changed in place.
        /// </summary>
        public List<string> Values { get; private set; }

        public StringOutputColumn(string header, List<string> values)
        {
            Header = header;
            Values = values;
        }
    }

    public class SnipOutputColumn : OutputColumn
    {
        public List<Snip> Values { get; private set; }

        public SnipOutputColumn(string header, List<Snip> snips)
        {
            Header = header;
            Values = snips;
        }
    }
}
