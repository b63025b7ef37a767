/*
 * Supplies thumbnail images for documents, either by rendering one through the document's
 * processor or by loading a stored image file. Both paths log a failure and return a fallback
 * image instead of throwing. A missing or unreadable file returns a gray square built once in the
 * constructor, while a rendering failure returns a fresh blank bitmap. MaxEdgeLength sets the size
 * of both fallbacks.
 */
using ObreLix.Interfaces;
using ObreLix.Models.DataStorage;
using ObreLix.Services.Logging;
using System;
using System.Drawing;
using System.IO;

namespace ObreLix.Services
{
    public class ThumbnailService : IThumbnailService
    {
        private readonly int MaxEdgeLength;
        private readonly Bitmap defaultBitmap;
        private readonly ILogger logger;

        public ThumbnailService(int maxEdgeLength, ILogger _logger)
        {
            this.MaxEdgeLength = maxEdgeLength;
            this.logger = _logger;
            // Built once and reused by every fallback; MaxEdgeLength must already be set, since
            // the size is read from it.
            this.defaultBitmap = CreateDefaultBitmap(this.MaxEdgeLength, this.MaxEdgeLength);
        }

        public Image CreatePdfThumbnail(IPribevioDocument pribevioDocument)
        {
            try
            {
                using (var docProcessor = pribevioDocument.GetDocumentProcessor())
                {
                    return docProcessor.CreateBitmap(1, this.MaxEdgeLength);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of {nameof(CreatePdfThumbnail)}.{Environment.NewLine}{ex}", null));
            }

            // Reached only after a logged exception; a new Bitmap starts with every pixel
            // transparent black, unlike the gray default.
            return new Bitmap(this.MaxEdgeLength, this.MaxEdgeLength);
        }

        public Image GetPdfThumbnail(string thumbnailPath)
        {
            if (!File.Exists(thumbnailPath))
            {
                this.logger.Log(new LogEntry(LoggingEventType.Information, $"Thumbnail file does not exist: {thumbnailPath}", null));
                // The same instance is returned on every miss, so a caller that disposes or draws
                // on it changes what later calls get.
                return this.defaultBitmap;
            }

            try
            {
                using (var thumbnail = new Bitmap(thumbnailPath))
                {
                    // Copying lets the using block dispose the loaded bitmap, which keeps its file
                    // open until disposed, so the returned image holds no file handle.
                    return new Bitmap(thumbnail);
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of {nameof(GetPdfThumbnail)}.", ex));
                return this.defaultBitmap;
            }
        }

        private const int GRAY_VALUE = 128;

        private Bitmap CreateDefaultBitmap(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            // The three-argument FromArgb sets alpha to 255, so the fill is opaque mid gray.
            var gray = Color.FromArgb(GRAY_VALUE, GRAY_VALUE, GRAY_VALUE);
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    bitmap.SetPixel(x, y, gray);
                }
            }

            return bitmap;
        }
    }
}
