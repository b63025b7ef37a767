// Stand-in for BitMiracle.Docotic.Pdf.PdfImage and PdfImageCompression of the
// BitMiracle.Docotic.Pdf package (not served). The image is read with PdfPig 0.1.16, decoded and
// re-encoded with SixLabors.ImageSharp 2.1.13 and written back into the PDFsharp 6.2.4 image
// XObject. No served package writes JBIG2, CCITT or JPEG 2000: bilevel output is written as 1-bit
// Flate data and JPEG 2000 output as JPEG. Recompression without resizing keeps the smaller stream.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PdfSharp.Pdf;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using UglyToad.PdfPig.Content;

namespace BitMiracle.Docotic.Pdf
{
    public enum PdfImageCompression
    {
        None,
        Flate,
        Jpeg,
        Jpeg2000,
        JBig2,
        Group3Fax,
        Group4Fax,
    }

    public sealed class PdfImage
    {
        private static int inlineCount;
        private readonly PdfDocument owner;
        private readonly IPdfImage read;
        private readonly PdfDictionary dict;
        private PdfDictionary written;

        internal PdfImage(PdfDocument owner, IPdfImage read, PdfDictionary dict)
        {
            this.owner = owner;
            this.read = read;
            this.dict = dict;
            Id = dict != null ? dict.Reference.ObjectID.ToString() : "inline " + System.Threading.Interlocked.Increment(ref inlineCount);
        }

        public string Id { get; }
        public bool IsInline => read.IsInlineImage;
        public bool IsMask => read.IsImageMask;
        public int Width => dict?.Elements.GetInteger("/Width") ?? read.WidthInSamples;
        public int Height => dict?.Elements.GetInteger("/Height") ?? read.HeightInSamples;
        public int BitsPerComponent => dict?.Elements.GetInteger("/BitsPerComponent") ?? read.BitsPerComponent;

        public int ComponentCount
        {
            get
            {
                string space = dict?.Elements.GetName("/ColorSpace");
                return space == "/DeviceGray" ? 1 : space == "/DeviceRGB" ? 3 : space == "/DeviceCMYK" ? 4 : read.ColorSpaceDetails?.NumberOfColorComponents ?? 1;
            }
        }

        public PdfImageCompression Compression
        {
            get
            {
                PdfItem filter = dict?.Elements.GetValue("/Filter");
                string name = filter is PdfArray array && array.Elements.Count > 0 ? array.Elements.GetName(array.Elements.Count - 1) : (filter as PdfName)?.Value;
                switch (name ?? (read.ImageDictionary.TryGet(UglyToad.PdfPig.Tokens.NameToken.Filter, out UglyToad.PdfPig.Tokens.NameToken n) ? "/" + n.Data : null))
                {
                    case "/DCTDecode":
                        return PdfImageCompression.Jpeg;
                    case "/JPXDecode":
                        return PdfImageCompression.Jpeg2000;
                    case "/JBIG2Decode":
                        return PdfImageCompression.JBig2;
                    case "/CCITTFaxDecode":
                        PdfDictionary parms = dict?.Elements.GetDictionary("/DecodeParms");
                        return parms != null && parms.Elements.GetInteger("/K") < 0 ? PdfImageCompression.Group4Fax : PdfImageCompression.Group3Fax;
                    case "/FlateDecode":
                        return PdfImageCompression.Flate;
                    default:
                        return PdfImageCompression.None;
                }
            }
        }

        public void ResizeTo(int width, int height, PdfImageCompression compression)
        {
            ResizeTo(width, height, compression, 75);
        }

        /// <summary>
        /// Quality is 0-100 for JPEG and the Flate level 0-9 for Flate.
        /// </summary>
        public void ResizeTo(int width, int height, PdfImageCompression compression, int quality)
        {
            using (Image<Rgb24> image = Decode())
            {
                if (image == null)
                {
                    return;
                }
                image.Mutate(x => x.Resize(Math.Max(1, width), Math.Max(1, height)));
                Write(dict, image, compression, quality, false);
            }
        }

        public void RecompressWithGroup4Fax()
        {
            Recompress(PdfImageCompression.Group4Fax, 9);
        }

        public void RecompressWithJpeg(int quality = 75)
        {
            Recompress(PdfImageCompression.Jpeg, quality);
        }

        /// <summary>
        /// The rate is the wanted compression ratio; it is turned into a JPEG quality.
        /// </summary>
        public void RecompressWithJpeg2000(int rate)
        {
            Recompress(PdfImageCompression.Jpeg2000, Math.Clamp(100 - 2 * rate, 10, 95));
        }

        /// <summary>
        /// The XObject to draw the image with; an inline image is written as a new XObject (once,
        /// when the document's XObject cache is on).
        /// </summary>
        internal PdfDictionary XObject(bool cached)
        {
            if (dict != null)
            {
                return dict;
            }
            if (cached && written != null)
            {
                return written;
            }
            using (Image<Rgb24> image = Decode())
            {
                if (image == null)
                {
                    return null;
                }
                var created = new PdfDictionary(owner.Doc);
                created.Elements.SetName("/Type", "/XObject");
                created.Elements.SetName("/Subtype", "/Image");
                created.CreateStream(Array.Empty<byte>());
                owner.Doc.Internals.AddObject(created);
                Write(created, image, PdfImageCompression.Flate, 9, false);
                if (cached)
                {
                    written = created;
                }
                return created;
            }
        }

        private void Recompress(PdfImageCompression compression, int quality)
        {
            using (Image<Rgb24> image = Decode())
            {
                if (image != null && dict != null)
                {
                    Write(dict, image, compression, quality, true);
                }
            }
        }

        private Image<Rgb24> Decode()
        {
            try
            {
                if (dict != null && Compression == PdfImageCompression.Jpeg)
                {
                    return Image.Load<Rgb24>(dict.Stream.Value);
                }
                return read.TryGetPng(out byte[] png) ? Image.Load<Rgb24>(png) : null;
            }
            catch (Exception)
            {
                // An image no decoder here can read is left as it is.
                return null;
            }
        }

        private static void Write(PdfDictionary dict, Image<Rgb24> image, PdfImageCompression compression, int quality, bool onlyIfSmaller)
        {
            if (dict == null)
            {
                return;
            }
            bool gray = true;
            image.ProcessPixelRows(rows =>
            {
                for (int y = 0; y < rows.Height && gray; y++)
                {
                    foreach (Rgb24 p in rows.GetRowSpan(y))
                    {
                        if (p.R != p.G || p.G != p.B)
                        {
                            gray = false;
                            break;
                        }
                    }
                }
            });
            byte[] data;
            string filter = "/FlateDecode";
            int bits = 8;
            bool bilevel = compression == PdfImageCompression.JBig2 || compression == PdfImageCompression.Group3Fax || compression == PdfImageCompression.Group4Fax;
            if (compression == PdfImageCompression.Jpeg || compression == PdfImageCompression.Jpeg2000)
            {
                using (var output = new MemoryStream())
                {
                    image.SaveAsJpeg(output, new JpegEncoder { Quality = Math.Clamp(quality, 1, 100), ColorType = gray ? JpegColorType.Luminance : JpegColorType.YCbCrRatio420 });
                    data = output.ToArray();
                }
                filter = "/DCTDecode";
            }
            else
            {
                data = Deflate(Samples(image, gray || bilevel, bilevel), bilevel ? 9 : quality);
                gray |= bilevel;
                bits = bilevel ? 1 : 8;
            }
            if (onlyIfSmaller && data.Length >= (dict.Stream?.Value?.Length ?? int.MaxValue))
            {
                return;
            }
            dict.Stream.Value = data;
            dict.Elements.SetInteger("/Length", data.Length);
            dict.Elements.SetName("/Filter", filter);
            dict.Elements.SetInteger("/Width", image.Width);
            dict.Elements.SetInteger("/Height", image.Height);
            dict.Elements.SetInteger("/BitsPerComponent", bits);
            dict.Elements.SetName("/ColorSpace", gray ? "/DeviceGray" : "/DeviceRGB");
            dict.Elements.Remove("/DecodeParms");
            dict.Elements.Remove("/Decode");
            if (dict.Elements.GetValue("/Mask") is PdfArray)
            {
                // A colour-key mask names colours of the old colour space.
                dict.Elements.Remove("/Mask");
            }
        }

        private static byte[] Samples(Image<Rgb24> image, bool gray, bool bilevel)
        {
            int rowBytes = bilevel ? (image.Width + 7) / 8 : image.Width * (gray ? 1 : 3);
            byte[] samples = new byte[rowBytes * image.Height];
            image.ProcessPixelRows(rows =>
            {
                for (int y = 0; y < rows.Height; y++)
                {
                    Span<Rgb24> row = rows.GetRowSpan(y);
                    for (int x = 0; x < row.Length; x++)
                    {
                        int luma = (row[x].R * 299 + row[x].G * 587 + row[x].B * 114) / 1000;
                        if (bilevel)
                        {
                            if (luma >= 128)
                            {
                                samples[y * rowBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                            }
                        }
                        else if (gray)
                        {
                            samples[y * rowBytes + x] = (byte)luma;
                        }
                        else
                        {
                            samples[y * rowBytes + 3 * x] = row[x].R;
                            samples[y * rowBytes + 3 * x + 1] = row[x].G;
                            samples[y * rowBytes + 3 * x + 2] = row[x].B;
                        }
                    }
                }
            });
            return samples;
        }

        private static byte[] Deflate(byte[] data, int level)
        {
            var compressionLevel = level <= 0 ? CompressionLevel.NoCompression : level <= 3 ? CompressionLevel.Fastest : level <= 6 ? CompressionLevel.Optimal : CompressionLevel.SmallestSize;
            using (var output = new MemoryStream())
            {
                using (var zlib = new ZLibStream(output, compressionLevel, true))
                {
                    zlib.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
