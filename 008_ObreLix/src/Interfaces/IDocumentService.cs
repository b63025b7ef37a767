using ObreLix.Models.DataStorage;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Imports one document; the return type is the interface, not PRIBEVIODocument.
    /// </summary>
    internal interface IDocumentService
    {
        IPribevioDocument ImportDocument();
    }
}
