using System.Collections.Generic;
using ObreLix.Models.Drawing.Shapes;

namespace ObreLix.Models.Drawing.Pages.IC
{
    /// <summary>
    /// Contract of <see cref="IcStatementPageFactory"/>.
    /// </summary>
    public interface IIcStatementPageFactory
    {
        int ItemIndex { get; }

        /// <summary>
        /// Statement pages come keyed by an int. Reference pages come typed as IReferencePage.
        /// </summary>
        Dictionary<int, IIcStatementPage> CreateIcStatementPages(PRIBEVIOVersion pribevioVersion);

        /// <summary>
        /// The page total is passed separately from the version.
        /// </summary>
        List<ScrollbarHighlight> CreateScrollbarHighlights(PRIBEVIOVersion pribevioVersion, int totalPages);

        Dictionary<int, IReferencePage> CreateReferencePages(PRIBEVIOVersion pribevioVersion);
    }
}
