using System.IO;
using System.Threading.Tasks;

namespace ObreLix.Services.DocumentProcessing
{
    /// <summary>
    /// Contract of <see cref="PdfCompressor"/>.
    /// </summary>
    public interface IPdfCompressor
    {
        bool IsAvailable { get; }

        /// <summary>
        /// Both methods take a MemoryStream, not just any Stream.
        /// </summary>
        Task CompressPdfToStream(string inputPath, MemoryStream outputStream, string password);

        Task CompressPdfStream(MemoryStream inputStream, string password);
    }
}
