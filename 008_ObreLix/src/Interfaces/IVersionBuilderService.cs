using ObreLix.Models;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Builds a new version from imported documents.
    /// </summary>
    public interface IVersionBuilderService
    {
        /// <summary>
        /// Creates a new version (also loads the corresponding pdfs from disk and opens them).
        /// </summary>
        /// <param name="versionDocuments">Documents information to import</param>
        /// <param name="runOcr">Indicator of running OCR</param>
        /// <param name="cancellationTokenSource">CancellationToken to abort execution</param>
        /// <param name="projectName">Project name</param>
        /// <returns>Task with a "BOOLEAN" value. If it's true then operation was successful, false - otherwise</returns>
        Task<bool> CreateVersion(VersionDocument[] versionDocuments, bool runOcr, CancellationTokenSource cancellationTokenSource, string projectName = null);
    }
}
