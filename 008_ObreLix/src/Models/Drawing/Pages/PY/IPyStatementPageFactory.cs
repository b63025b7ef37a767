using System.Collections.Generic;
using ObreLix.Models.Drawing.Shapes;

namespace ObreLix.Models.Drawing.Pages.PY
{
    /// <summary>
    /// Contract of <see cref="PyStatementPageFactory"/>.
    /// </summary>
    public interface IPyStatementPageFactory
    {
        Dictionary<int, IPyStatementPage> CreatePyStatementPages(PRIBEVIOVersion pribevioVersion);

        /// <summary>
        /// Returns reference pages as IBaseDrawablePage, where the IC factory returns
        /// IReferencePage.
        /// </summary>
        Dictionary<int, IBaseDrawablePage> CreateReferencePages(PRIBEVIOVersion pribevioVersion);

        List<ScrollbarHighlight> CreateScrollbarHighlights(PRIBEVIOVersion pribevioVersion, int totalPages);
    }
}
