/*
 * Holds storage defaults: compression on, and a PDF compression threshold of 20,000,000 bytes.
 */
using ObreLix.Models.DataStorage.Interfaces;

namespace ObreLix.Services
{
    public class StorageSettings
    {
        public bool UseCompression { get; set; } = true;

        public uint PdfCompressThresholdBytes { get; set; } = 20000000;
    }
}
