using QualeZo.Services;
using ObreLix.Models.DataStorage;
using ObreLix.Services.Logging;
using ObreLix.Views.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.Services.DocumentComparison
{
    /// <summary>
    /// Contract of <see cref="DocumentComparisonService"/>.
    /// </summary>
    public interface IDocumentComparisonService
    {
        void CompareDocumentsAsync(IPribevioDocument currentDocument, IPribevioDocument previousDocument, CancellationToken cancellationToken, Action<VersionComparisonResults> callback);

        StatementPoint GetOldDocumentTarget(IPribevioDocument currentDocument, IPribevioDocument previousDocument, StatementPoint statementPoint);
    }
}
