using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace IxdeLia.Wpf.Common.Extensions
{
    public static class ClipboardExtensions
    {
        /// <summary>
        /// Returns a copy of the clipboard image, or null when no format matches or reading fails.
        /// </summary>
        public static Bitmap TryGetClipboardImage(this IDataObject retrievedData)
        {
            // Experience in Snipping Tool >> Snips are always in PNG format on clipboard

            try
            {
                Bitmap image = null;
                // PNG is checked first because snips are placed as PNG streams.
                if (retrievedData.GetDataPresent("PNG", false))
                {
                    var png = (retrievedData.GetData("PNG", false)) as MemoryStream;
                    if (png != null)
                    {
                        // make sure to clone the image so we can dispose from stream
                        using (var bitmap = new Bitmap(png))
                        {
                            // The clone outlives the stream-backed bitmap, which GDI+ would
                            // otherwise need kept open.
                            image = bitmap.Clone() as Bitmap;
                        }
                    }
                }

                // sometimes it seems to be bitmap, not containing PNG
                if (image == null && retrievedData.GetDataPresent(DataFormats.Bitmap))
                {
                    image = new Bitmap((Image)retrievedData.GetData(DataFormats.Bitmap));
                }

                // sometimes image
                if (image == null && retrievedData.GetDataPresent(typeof(Image)))
                {
                    // Last fallback for data stored as an Image object.
                    image = new Bitmap((Image)retrievedData.GetData(typeof(Image)));
                }
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
