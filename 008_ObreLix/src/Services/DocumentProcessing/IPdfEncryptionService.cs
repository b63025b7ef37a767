namespace ObreLix.Services.DocumentProcessing
{
    /// <summary>
    /// Contract of <see cref="PdfEncryptionService"/>.
    /// </summary>
    public interface IPdfEncryptionService
    {
        bool IsPdfEncrypted(string inputPath);

        bool IsPasswordCorrect(string documentPath, string password);
    }
}
