namespace ObreLix.Models.Settings.OCR
{
    /// <summary>
    /// Endpoint and key of an OCR engine, and whether it is on.
    /// </summary>
    public interface IOcrSettings
    {
        bool Enabled { get; }

        string Endpoint { get; }

        string Key { get; }
    }
}
