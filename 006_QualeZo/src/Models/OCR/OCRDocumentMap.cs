/*
 * Pairs a document with a page number; both can still be changed after construction.
 */
using QualeZo.Models.Documents;

namespace QualeZo.Models.OCR
{
    public class OCRDocumentMap
    {
        public IDocument Doc { get; set; }
        public int Page { get; set; }
        public OCRDocumentMap(IDocument doc, int page)
        {
            Doc = doc;
            Page = page;
        }
    }
}
