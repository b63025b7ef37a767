using ObreLix.Models.DataStorage.Enums;
using ObreLix.Models.Settings.OCR;

namespace ObreLix.Services.OCR
{
    /// <summary>
    /// Contract of <see cref="OcrProvider"/>.
    /// </summary>
    public interface IOcrProvider
    {
        /// <summary>
        /// Settings, service and type are exposed together.
        /// </summary>
        IOcrSettings Settings { get; }

        IOcrService Service { get; }

        OcrType OcrType { get; }
    }
}
