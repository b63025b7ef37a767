using QualeZo.Services;
using ObreLix.Models.DataStorage;
using ObreLix.Views.Controls;
using System;
using System.Threading;

namespace ObreLix.Services.DocumentComparison
{
    /// <summary>
    /// Contract of <see cref="DocumentComparisonService"/>.
    /// </summary>
    public interface IDocumentComparisonService
    {
        /// <summary>
        /// Returns void. Results arrive only through the callback, so a caller cannot await
        /// completion.
        /// </summary>
        void CompareDocumentsAsync(IPribevioDocument currentDocument, IPribevioDocument previousDocument, CancellationToken cancellationToken, Action<VersionComparisonResults> callback);

        StatementPoint GetOldDocumentTarget(IPribevioDocument currentDocument, IPribevioDocument previousDocument, StatementPoint statementPoint);
    }
}
