/*
 * Writes into the PDF at filePath, optionally to a separate output path, and returns a bool
 * result.
 */
namespace QualeZo.Interfaces
{
    public interface IPdfWriter
    {
        bool WriteIntoPdf(string filePath, string outputFilePath = null);
    }
}
