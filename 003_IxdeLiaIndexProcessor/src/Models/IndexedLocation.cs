/*
 * Describes one indexed hit on a page: its box, with derived right and bottom edges, plus its
 * type, text, angle and serialization id. Document and Next are excluded from JSON, so a
 * serialization round-trip leaves them null.
 */
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Utils;
using System;
using System.Text.Json.Serialization;


namespace IxdeLia.Index.Processor.Models
{
    public class IndexedLocation
    {
        [JsonIgnore]
        public IDocument Document { get; set; }
        /// <summary>
        /// Next links this location to another one; copies share this reference instead of
        /// duplicating the chain.
        /// </summary>
        [JsonIgnore]
        public IndexedLocation Next { get; set; }
        public int PageNumber { get; set; }
        public float Top { get; set; }
        public float Left { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        /// <summary>
        /// Right and Bottom are computed on each read, e.g. Left 10 and Width 5 give Right 15, so
        /// changing Left or Width moves them.
        /// </summary>
        public float Right => Left + Width;
        public float Bottom => Top + Height;
        public IndexType IndexType { get; set; }
        public string Text { get; set; }
        public int Angle { get; set; } = 0;
        public int SerializationId { get; set; }
        public IndexedLocation()
        {

        }
        public IndexedLocation(IDocument document, int pageNumber, float left, float top, float width, float height, IndexType indexType)
        {
            Document = document;
            PageNumber = pageNumber;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            IndexType = indexType;
        }
        /// <summary>
        /// Copies all settable properties one by one; Document and Next are shared references, not
        /// cloned.
        /// </summary>
        public IndexedLocation(IndexedLocation loc)
        {
            Document = loc.Document;
            PageNumber = loc.PageNumber;
            Left = loc.Left;
            Top = loc.Top;
            Width = loc.Width;
            Height = loc.Height;
            IndexType = loc.IndexType;
            Text = loc.Text;
            SerializationId = loc.SerializationId;
            Next = loc.Next;
            Angle = loc.Angle;
        }
    }
}
