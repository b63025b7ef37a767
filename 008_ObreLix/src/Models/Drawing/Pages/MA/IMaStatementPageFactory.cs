using ObreLix.Models.Drawing.Shapes;
using System.Collections.Generic;

namespace ObreLix.Models.Drawing.Pages.MA
{
    /// <summary>
    /// Contract of <see cref="MaStatementPageFactory"/>.
    /// </summary>
    public interface IMaStatementPageFactory
    {
        Dictionary<int, IMaStatementPage> CreateMaStatementPages(PRIBEVIOVersion pribevioVersion);

        /// <summary>
        /// Same signature as the IC and PY factories' scrollbar methods.
        /// </summary>
        List<ScrollbarHighlight> CreateScrollbarHighlights(PRIBEVIOVersion pribevioVersion, int totalPages);
    }
}
