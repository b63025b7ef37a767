using System;
using BitMiracle.Docotic.Pdf;
using System.IO;
using System.Linq;

namespace QualeZo.BitMiracle
{
    /// <summary>
    /// Shrinks PDFs by recompressing or downscaling images, dropping unused data and subsetting
    /// fonts. All three entry points use the same save options.
    /// </summary>
    public static class BitMiracleCompression
    {
        /// <summary>
        /// Images painted with more pixels per inch than this are downscaled to it.
        /// </summary>
        private const float TargetResolution = 300;

        // Reduce target pdf document size
        public static void CompressPDF(string filePath, string outputFilePath)
        {
            PdfConfigurationOptions pdfOptions = PdfConfigurationOptions.Create();
            pdfOptions.XObjectCache.Enabled = true;
            using (PdfDocument pdf = new PdfDocument(filePath, pdfOptions))
            {
                CompressPdfDocument(pdf);
                PdfSaveOptions saveOptions = new PdfSaveOptions
                {
                    Compression = PdfCompression.Flate,
                    UseObjectStreams = true,
                    RemoveUnusedObjects = true,
                    OptimizeIndirectObjects = true,
                    WriteWithoutFormatting = true,
                };
                pdf.Save(outputFilePath, saveOptions);
            }
        }

        // Compress stream to reduce memory stream size
        public static void CompressStream(Stream stream, string password = "" )
        {
            PdfConfigurationOptions pdfOptions = PdfConfigurationOptions.Create();
            pdfOptions.XObjectCache.Enabled = true;
            // A null password is treated the same as an empty one.
            if (password == null)
                password = string.Empty;           
            PdfStandardDecryptionHandler decryptionHandler = new PdfStandardDecryptionHandler(password);
            MemoryStream output = new MemoryStream();
            using (PdfDocument pdf = new PdfDocument(stream, decryptionHandler, pdfOptions))
            {
                CompressPdfDocument(pdf);
                PdfSaveOptions saveOptions = new PdfSaveOptions
                {
                    Compression = PdfCompression.Flate,
                    UseObjectStreams = true,
                    RemoveUnusedObjects = true,
                    OptimizeIndirectObjects = true,
                    WriteWithoutFormatting = true,
                };

                // The result replaces the content of the stream the document was read from.
                pdf.Save(output, saveOptions);
            }
            stream.Position = 0;
            stream.SetLength(0);
            output.Position = 0;
            output.CopyTo(stream);
            output.Dispose();
        }

        /// <summary>
        /// The input is read from filePath and the output is written into the given stream, which
        /// is returned as the same instance.
        /// </summary>
        public static MemoryStream CompressToStream(MemoryStream stream, string filePath, string password = "")
        {
            PdfConfigurationOptions pdfOptions = PdfConfigurationOptions.Create();
            pdfOptions.XObjectCache.Enabled = true;
            if (password == null)
                password = string.Empty;
            PdfStandardDecryptionHandler decryptionHandler = new PdfStandardDecryptionHandler(password);
            using (PdfDocument pdf = new PdfDocument(filePath, decryptionHandler, pdfOptions))
            {
                CompressPdfDocument(pdf);
                PdfSaveOptions saveOptions = new PdfSaveOptions
                {
                    Compression = PdfCompression.Flate,
                    UseObjectStreams = true,
                    RemoveUnusedObjects = true,
                    OptimizeIndirectObjects = true,
                    WriteWithoutFormatting = true,
                };

                pdf.Save(stream, saveOptions);
                return stream;
            }
        }

        private static void CompressPdfDocument(PdfDocument pdf)
        {
            // Compressing this way has no impact on quality.
            pdf.ReplaceDuplicateObjects();
            // Duplicates are merged first so that a shared image is processed once. Images and
            // fonts are handled before RemoveUnusedResources so that anything they leave
            // unreferenced is dropped.
            CompressImages(pdf);
            pdf.RemoveStructureInformation();
            pdf.FlattenControls();
            UnembedFonts(pdf);
            pdf.RemoveUnusedResources();
            pdf.RemovePieceInfo();
        }

        private static void CompressImages(PdfDocument pdf)
        {
            // Images are keyed by Id so that one drawn on several pages is handled once. An image
            // is recorded only after a successful optimisation, so a skipped image is retried
            // wherever it is painted again.
            var uniqueImages = new System.Collections.Generic.HashSet<string>();
            for (int i = 0; i < pdf.PageCount; i++)
            {
                var page = pdf.Pages[i];
                var paintedImages = page.GetPaintedImages();
                foreach (var pi in paintedImages)
                {
                    var image = pi.Image;
                    if (uniqueImages.Contains(image.Id))
                        continue;

                    // Try to compress the current image if it's not processed yet.
                    if (OptimizeImage(pi))
                        uniqueImages.Add(image.Id);
                }
            }
        }

        private static bool OptimizeImage(PdfPaintedImage painted)
        {
            var image = painted.Image;
            if (image.IsInline)
            {
                // Compression of inline images may cause an issue with PDF.
                // Do not touch it.
                return false;
            }

            if (image.IsMask)
            {
                // We can compress it but it doesn't make much sense. These images are unlikely to occupy many space.
                return false;
            }

            if (image.Width < 8 || image.Height < 8)
            {
                // Images like these are unlikely to occupy much space.
                return false;
            }

            // By default, this method draws an image in a 1x1 square so it can be scaled to bounds.
            // GetPaintedImages() method reports a size of this area as 72x72. For this reason we need
            // to scale the returned values according to the PDF resolution: points at 72 per inch
            // become pixels at TargetResolution.
            const float scale = TargetResolution / CoreConstants.StandardDPI;
            int width = Math.Max(1, (int)(painted.Bounds.Width * scale));
            int height = Math.Max(1, (int)(painted.Bounds.Height * scale));
            // The smaller axis ratio is used so that neither side drops below its painted size.
            // Example: 600x300 pixels painted at 200x150 pixels of TargetResolution gives 3 and 2,
            // so ratio 2 and a new size of 300x150.
            double ratio = Math.Min(
                (double)image.Width / width,
                (double)image.Height / height);

            if (ratio <= 1)
            {
                // The image has no extra pixels. Compress it without resizing.
                return RecompressImage(image);
            }

            // For example, a 1050-pixel image painted at 1000 gives 1.05 and is left as is.
            if (ratio < 1.1)
            {
                // The change is too small. Don't compress it.
                return false;
            }

            if (image.Compression == PdfImageCompression.JBig2 ||
                image.Compression == PdfImageCompression.Group4Fax ||
                image.Compression == PdfImageCompression.Group3Fax)
            {
                return ResizeBilevelImage(image, ratio);
            }

            int newWidth = (int)Math.Floor(image.Width / ratio);
            int newHeight = (int)Math.Floor(image.Height / ratio);
            // 8-bit colour images and grey JPEGs go to JPEG at quality 90. Everything else goes to
            // Flate at level 9.
            if ((image.ComponentCount >= 3 && image.BitsPerComponent == 8) ||
                IsGrayJpeg(image))
            {
                image.ResizeTo(newWidth, newHeight, PdfImageCompression.Jpeg, 90);
            }
            else
            {
                // Monochrome image. ZIP works better than JPEG for them but image quality should be high enough.
                image.ResizeTo(newWidth, newHeight, PdfImageCompression.Flate, 9);
            }

            return true;
        }

        private static bool RecompressImage(PdfImage image)
        {
            // Only 1-bit, single-component Group 4 images take this path.
            if (image.ComponentCount == 1 &&
                image.BitsPerComponent == 1 &&
                image.Compression == PdfImageCompression.Group4Fax)
            {
                image.RecompressWithGroup4Fax();
                return true;
            }

            if (image.BitsPerComponent == 8 &&
                image.ComponentCount >= 3 && // RGB or CMYK
                image.Compression != PdfImageCompression.Jpeg &&
                image.Compression != PdfImageCompression.Jpeg2000)
            {
                // This applies only when both sides are under 64 pixels. A 64x10 image still goes
                // to JPEG 2000.
                if (image.Width < 64 && image.Height < 64)
                {
                    // A lot of small JPEG images may cause visible overhead.
                    // Let's use a faster method for small images.
                    image.RecompressWithJpeg();
                }
                else
                {
                    // Losses scheme usually gives better
                    // compression ratio than JPEG.
                    image.RecompressWithJpeg2000(10);
                }
                return true;
            }

            return false;
        }

        private static bool ResizeBilevelImage(PdfImage image, double ratio)
        {
            // JBIG2 and Fax Group 4 images usually have good compression ratio.
            // We don't want image quality to degrade too fast.
            int scale = (int)ratio;
            if (scale > 3)
                scale = Math.Min(scale - 2, 3);

            // No need to touch JBig images as they have much better compression now.

            if (scale == 1 && image.Compression == PdfImageCompression.JBig2)
                return false;

            // Integer division drops remainders: a 1001-pixel width at scale 2 becomes 500.
            image.ResizeTo(image.Width / scale, image.Height / scale, PdfImageCompression.JBig2);
            return true;
        }

        private static bool IsGrayJpeg(PdfImage image)
        {
            return (image.Compression == PdfImageCompression.Jpeg || image.Compression == PdfImageCompression.Jpeg2000) &&
                   image.ComponentCount == 1 &&
                   image.BitsPerComponent == 8;
        }

        public static void UnembedFonts(PdfDocument pdf)
        {
            string[] allowedFonts = new string[0];
            string[] knownAnsiFonts = { "MS-Mincho", "HeiseiMin-W3" };

            foreach (PdfFont font in pdf.GetFonts())
            {
                // Fonts that are not embedded, use the built-in encoding or are in knownAnsiFonts
                // are never changed.
                if (font.Embedded &&
                    font.EncodingName != "Built-In" &&
                    !Array.Exists(knownAnsiFonts, name => font.Name == name))
                {
                    // A TrueType or CIDType2 font with a matching system font keeps its embedding
                    // and is trimmed to the glyphs in use.
                    if ((font.Format == PdfFontFormat.TrueType || font.Format == PdfFontFormat.CidType2) &&
                        SystemFontLoader.Instance.Load(font.Name, font.Bold, font.Italic) != null)
                    {
                        font.RemoveUnusedGlyphs();
                    }
                    else if (Array.Exists(allowedFonts, name => font.Name == name))
                    {
                        font.Unembed();
                    }
                }
            }
        }
    }
}
