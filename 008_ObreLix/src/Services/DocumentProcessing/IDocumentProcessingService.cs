using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models.Documents;
using QualeZo.Models.OCR;
using ObreLix.Builders;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Enums;
using ObreLix.Models.Exceptions;
using ObreLix.Models.Settings.OCR;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using ObreLix.Services.OCR;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.Services.DocumentProcessing
{
    /// <summary>
    /// Contract of <see cref="DocumentProcessingService"/>.
    /// </summary>
    public interface IDocumentProcessingService
    {
        Task<IEnumerable<IPribevioDocument>> ProcessDocuments(IEnumerable<IPribevioDocument> documents, bool runOcr, CancellationToken cancellationToken);

        Task<IPribevioDocument> GetOrCreateDocument(VersionDocument versionDocument, bool runOcr, CancellationToken cancellationToken);

        Task<bool> AnyDocumentRequiresOCR(IEnumerable<IPribevioDocument> documents, CancellationToken cancellationToken);

        Task<bool> TryRotateDocumentPage(IPribevioDocument document, int pageNumber, int angle);
    }
}
