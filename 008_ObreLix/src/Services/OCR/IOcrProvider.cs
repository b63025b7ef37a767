using IxdeLia.AzureDocumentIntelligence.Services;
using QualeZo.Models.Settings;
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using ObreLix.Interfaces;
using ObreLix.Models.DataStorage.Enums;
using ObreLix.Models.Settings.OCR;
using ObreLix.Services.Logging;
using Microsoft.Extensions.Options;

namespace ObreLix.Services.OCR
{
    /// <summary>
    /// Contract of <see cref="OcrProvider"/>.
    /// </summary>
    public interface IOcrProvider
    {
        IOcrSettings Settings { get; }

        IOcrService Service { get; }

        OcrType OcrType { get; }
    }
}
