/*
 * Implements IPdfWriter by passing both arguments unchanged to the static PdfUtils.WriteIntoPdf.
 */
using QualeZo.Interfaces;

namespace QualeZo.Utils
{
    public class PdfWriter : IPdfWriter
    {
        public bool WriteIntoPdf(string filePath, string? outputFilePath = null)
        {
            return PdfUtils.WriteIntoPdf(filePath, outputFilePath);
        }
    }
}
