using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;

namespace QualeZo.Utils
{
    public static class FilenameIndexedLocationHelper
    {
        /// <summary>
        /// Filename locations span an empty area on page 1 to ensure filename is found at the top of a page display
        /// </summary>
        public static IndexedLocation CreateFilenameIndexedLocationForDocument(Document doc)
        {
            // The location has zero width and height, placed one centimetre in from the top-left
            // corner.
            return new IndexedLocation(doc, 1, // page number
                CoreConstants.PixelsPerCM, CoreConstants.PixelsPerCM, // left and top
                CoreConstants.PixelsPerCM, CoreConstants.PixelsPerCM, // right and bottom
                IndexType.FileName); // type
        }
    }
}
