/*
 * Lists OCR kinds; None is zero, so uninitialised fields hold None.
 */
namespace ObreLix.Models.DataStorage.Enums
{
    public enum OcrType
    {
        None = 0,
        VisionApi = 1,
        DocumentIntelligence = 2
    }
}
