/*
 * Lowers the inherited per-request limits to one page, 20 MB and 25 inches. It reuses the base
 * constructor and leaves the non-virtual character and parallel-request limits as they are.
 */
namespace ObreLix.Models.Settings.OCR
{
    public class UniversalOcrSettings : VisionOcrSettings
    {
        public UniversalOcrSettings(bool _enabled, string _endpoint, string _key, bool _previewVersion = false) : base(_enabled, _endpoint, _key, _previewVersion)
        {
        }

        /// <inheritdoc/>
        public override int MaxPagesPerRequest { get; } = 1;

        /// <inheritdoc/>
        public override double MaxSizeMBPerRequest { get; } = 20;

        /// <inheritdoc/>
        public override double MaxPageDimensionInch { get; } = 25;
    }
}
