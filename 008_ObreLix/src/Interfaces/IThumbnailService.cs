using ObreLix.Models.DataStorage;
using System.Drawing;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Makes thumbnails from a document and loads saved ones from disk.
    /// </summary>
    public interface IThumbnailService
    {
        Image CreatePdfThumbnail(IPribevioDocument pribevioDocument);

        /// <summary>
        /// Loads a thumbnail image saved at the given path.
        /// </summary>
        Image GetPdfThumbnail(string thumbnailPath);
    }
}
