/*
 * Holds the flag, endpoint, key and preview switch for an OCR service, plus per-request limits.
 * Page count, size and page dimension are virtual so subclasses can lower them, and every value is
 * fixed once built.
 */
namespace ObreLix.Models.Settings.OCR
{
    public class VisionOcrSettings : IVisionOcrSettings
    {
        /// <summary>
        /// Preview is false when the argument is left out.
        /// </summary>
        public VisionOcrSettings(bool _enabled, string _endpoint, string _key, bool _previewVersion = false)
        {
            Enabled = _enabled;
            Key = _key;
            Endpoint = _endpoint;
            PreviewVersion = _previewVersion;
        }

        public bool Enabled { get; private set; }

        public string Key { get; private set; }

        public string Endpoint { get; private set; }

        public bool PreviewVersion { get; private set; }

        /// <inheritdoc/>
        public virtual int MaxPagesPerRequest { get; } = 2000;

        /// <inheritdoc/>
        public virtual double MaxSizeMBPerRequest { get; } = 50;

        /// <inheritdoc/>
        public virtual double MaxPageDimensionInch { get; } = 138;

        /// <inheritdoc/>
        public int MaxCharactersForOCR { get; } = 1000;

        /// <inheritdoc/>
        public int MaxParallelRequests { get; } = 3;
    }
}
