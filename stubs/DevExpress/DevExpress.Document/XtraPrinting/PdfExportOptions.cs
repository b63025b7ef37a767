// Stand-in for DevExpress.XtraPrinting.PdfExportOptions (Compressed, ImageQuality, DocumentOptions.Producer) that 006
// passes to the spreadsheet and rich-text PDF export.
namespace DevExpress.XtraPrinting
{
    public class PdfExportOptions
    {
        /// <summary>
        /// Whether page content streams are Flate-compressed.
        /// </summary>
        public bool Compressed { get; set; } = true;

        /// <summary>
        /// JPEG quality of exported images; the text-only export of this stand-in writes none.
        /// </summary>
        public PdfJpegImageQuality ImageQuality { get; set; } = PdfJpegImageQuality.Highest;

        public PdfDocumentOptions DocumentOptions { get; } = new PdfDocumentOptions();
    }

    public class PdfDocumentOptions
    {
        public string Producer { get; set; }
    }

    public enum PdfJpegImageQuality
    {
        Highest
    }
}
