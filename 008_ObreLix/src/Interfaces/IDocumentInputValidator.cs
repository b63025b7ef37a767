/*
 * Checks a document file path, which may be required, returning a bool and a message.
 */
namespace ObreLix.Interfaces;

public interface IDocumentInputValidator
{
    bool ValidateDocumentInput(string filePath, bool required, out string message);
}
