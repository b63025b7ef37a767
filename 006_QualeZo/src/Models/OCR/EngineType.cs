/*
 * Names the three Azure OCR engine choices.
 */
namespace QualeZo.Models.OCR
{
    public enum EngineType
    {
        AzureOCR,
        AzureOCRNonLatin,
        AzureDocumentIntelligenceOCR
    }
}
