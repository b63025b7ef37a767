/*
 * Provides PDF compression through IPdfCompressor by passing each call straight to
 * BitMiracleCompression; both methods finish synchronously and return an already completed task.
 */
using System.IO;
using System.Threading.Tasks;
using QualeZo.BitMiracle;
using BitMiracle.Docotic;

namespace ObreLix.Services.DocumentProcessing;

public class PdfCompressor : IPdfCompressor
{
    /// <summary>
    /// Read once when the instance is created, so a later license change is not seen by this
    /// object.
    /// </summary>
    public bool IsAvailable { get; } = LicenseManager.HasValidLicense;

    public Task CompressPdfToStream(string inputPath, MemoryStream outputStream, string password)
    {
        BitMiracleCompression.CompressToStream(outputStream, inputPath, password);
        return Task.CompletedTask;
    }

    public Task CompressPdfStream(MemoryStream inputStream, string password)
    {
        BitMiracleCompression.CompressStream(inputStream, password);
        return Task.CompletedTask;
    }
}
