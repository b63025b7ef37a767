/*
 * Names a document's OCR state: unknown, no text, external OCR or IxdeLia OCR.
 */
namespace QualeZo.Models
{
    public enum DocumentOCRState
    {
        Unknown,
        NoText,
        ExternalOcr,
        IxdeLiaOcr
    }
}
