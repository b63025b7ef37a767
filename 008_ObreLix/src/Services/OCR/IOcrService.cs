using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ObreLix.Models;
using QualeZo.Models.OCR;

namespace ObreLix.Services.OCR
{
    /// <summary>
    /// An OCR engine that reads the text of the documents' image pages.
    /// </summary>
    public interface IOcrService
    {
        Task<OCRResponse> RunOCR(IEnumerable<PRIBEVIODocument> documents, CancellationToken cancellationToken);
    }
}
