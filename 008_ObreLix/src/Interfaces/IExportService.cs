using ObreLix.Models;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Writes an export of one version and then opens the file.
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// Exports the file to the specified destination path.
        /// </summary>
        /// <param name="version"><see cref="PRIBEVIOVersion"/> to export</param>
        /// <param name="path">The destination file path for exporting.</param>
        /// <param name="addComments">Indicates whether or not comments shall be exported.</param>
        /// <param name="exportFindings">Indicates whether or not findings shall be exported.</param>
        void ExportAndOpen(PRIBEVIOVersion version, string path, bool addComments, bool exportFindings);
    }
}
