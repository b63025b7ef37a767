using System.Collections.Generic;
using System.Linq;

namespace QualeZo.DocumentMatching
{
    /// <summary>
    /// Represents a row that is processed by the matching engine.
    /// </summary>
    public class DocumentMatchingRow
    {

        /// <summary>
        /// The line offset from the parameter.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// The test parameters for this row
        /// </summary>
        public List<DocumentMatchingParameter> TestParameters { get; set; }
    }
}
