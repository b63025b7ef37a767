using QualeZo.Services.Api.Models;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace QualeZo.Services.Api
{
    /// <summary>
    /// Fetches form extraction templates as a string and document matching templates as a typed
    /// response, both asynchronously, and loads one template as XML from a cloud URL synchronously.
    /// </summary>
    public interface ITemplateApiService
    {
        Task<string> GetFormExtractionTemplates(CancellationToken cancellationToken);
        Task<DocumentMatchingTemplateResponse> GetDocumentMatchingTemplates(CancellationToken cancellationToken);
        XElement GetTemplateFromCloudStorage(string cloudUrl);
    }
}
