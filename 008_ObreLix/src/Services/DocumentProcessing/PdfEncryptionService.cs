/*
 * Answers two questions about a PDF on disk: whether opening it needs a password, and whether a
 * given password opens it.
 */
using BitMiracle.Docotic.Pdf;
namespace ObreLix.Services.DocumentProcessing;

public class PdfEncryptionService : IPdfEncryptionService
{
    public bool IsPdfEncrypted(string inputPath)
    {
        var encryptionInfo = PdfDocument.GetEncryptionInfo(inputPath);
        
        // Only standard encryption that requires a password to open counts; unencrypted files and
        // other encryption info types return false.
        return encryptionInfo is PdfStandardEncryptionInfo encryptionInfoStandard && encryptionInfoStandard.RequiresPasswordToOpen;
    }

    public bool IsPasswordCorrect(string documentPath, string password)
    {
        var decryptionHandler = new PdfStandardDecryptionHandler(password);
        try
        {
            // Opening and immediately disposing the document is the whole test; only PdfException
            // means false, and any other exception propagates.
            using (var doc = new PdfDocument(documentPath, decryptionHandler)) { };
            return true;
        }
        catch (PdfException)
        {
            return false;
        }
    }
}
