/*
 * Contract for indexing a document into a collection keyed by that document, either from PDF
 * content (optionally given as base64) or from pages already read by OCR, using write and user
 * cultures and a cancellation token.
 */
using IxdeLia.Index.Processor.Interfaces;
using QualeZo.Indexes;
using QualeZo.Models;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace ObreLix.Builders
{
    public interface IIndexBuilder
    {
        MultiIndexCollection IndexDocument(Document document, CultureInfo writeCulture, CultureInfo userCulture, CancellationToken cancellationToken, string base64Content = null);

        MultiIndexCollection IndexDocument(Document document, List<IAzurePage> azurePages, bool azureOCR, CultureInfo writeCulture, CultureInfo userCulture, CancellationToken cancellationToken);
    }
}
