using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using System.Drawing;

namespace IxdeLia.Index.Processor.Search
{
    /// <summary>
    /// Search result object.
    /// </summary>
    public class SearchResult
    {
        /// <summary>
        /// Document in which search result was found.
        /// </summary>
        public IDocument Document { get; set; }

        /// <summary>
        /// Page number with result.
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Location rectangle of result.
        /// </summary>
        public RectangleF LocationRectangle { get; set; }

        /// <summary>
        /// Text of found result.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Signifies that search query and text match exactly (when searching with quotes).
        /// </summary>
        public bool ExactMatch { get; set; }

        /// <summary>
        /// Represents type of result.
        /// </summary>
        public IndexType IndexType { get; set; }

        /// <summary>
        /// Clean, normal path result constructor.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="pageNumber"></param>
        /// <param name="locationRectangle"></param>
        /// <param name="text"></param>
        /// <param name="exactMatch"></param>
        /// <param name="indexType"></param>
        public SearchResult(IDocument document, int pageNumber, RectangleF locationRectangle, string text, bool exactMatch, IndexType indexType)
        {
            Document = document;
            PageNumber = pageNumber;
            LocationRectangle = locationRectangle;
            Text = text;
            ExactMatch = exactMatch;
            IndexType = indexType;
        }
    }
}
