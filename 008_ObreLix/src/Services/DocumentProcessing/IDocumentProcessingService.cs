using ObreLix.Models;
using ObreLix.Models.DataStorage;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.Services.DocumentProcessing
{
    /// <summary>
    /// Contract of <see cref="DocumentProcessingService"/>.
    /// </summary>
    public interface IDocumentProcessingService
    {
        /// <summary>
        /// The runOcr flag is passed per call, not held by the service.
        /// </summary>
        Task<IEnumerable<IPribevioDocument>> ProcessDocuments(IEnumerable<IPribevioDocument> documents, bool runOcr, CancellationToken cancellationToken);

        Task<IPribevioDocument> GetOrCreateDocument(VersionDocument versionDocument, bool runOcr, CancellationToken cancellationToken);

        Task<bool> AnyDocumentRequiresOCR(IEnumerable<IPribevioDocument> documents, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the angle as an int and reports through Task&lt;bool&gt; whether the page was
        /// rotated.
        /// </summary>
        Task<bool> TryRotateDocumentPage(IPribevioDocument document, int pageNumber, int angle);
    }
}
