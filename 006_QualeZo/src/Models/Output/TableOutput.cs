/*
 * Ordered list of output columns that starts empty; columns are added to it rather than assigned.
 */
using System.Collections.Generic;

namespace QualeZo.Models.Output
{
    public class TableOutput
    {
        public List<OutputColumn> Columns { get; private set; } = new List<OutputColumn>();
    }
}
