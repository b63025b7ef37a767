using System.Collections.Generic;
using QualeZo.Models;
using QualeZo.Utils;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Adds a summary page to an export.
    /// </summary>
    public interface ISummaryDrawer
    {
        /// <summary>
        /// Adds a custom summary with its legends to the corresponding export document.
        /// </summary>
        /// <param name="reviewItems">
        /// A list that the custom summary should be generated for.
        /// This list will be used to calculate the amount of the same tickmarks to add information to the summary .
        /// </param>
        /// <param name="processor">
        /// The processor of the document the summary should be drawed for.
        /// The processor will be used to get information about the pages and the location of the indexed values.
        /// </param>
        void AddExportSummaryToDocument(IEnumerable<ReviewItem> reviewItems, DocumentProcessor processor);
    }
}
