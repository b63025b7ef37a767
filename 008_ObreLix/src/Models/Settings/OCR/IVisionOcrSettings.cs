namespace ObreLix.Models.Settings.OCR
{
    /// <summary>
    /// Settings of the Azure Vision OCR engine and the limits of one request to it.
    /// </summary>
    public interface IVisionOcrSettings : IOcrSettings
    {
        bool PreviewVersion { get; }

        int MaxPagesPerRequest { get; }

        double MaxSizeMBPerRequest { get; }

        double MaxPageDimensionInch { get; }

        int MaxCharactersForOCR { get; }

        int MaxParallelRequests { get; }
    }
}
