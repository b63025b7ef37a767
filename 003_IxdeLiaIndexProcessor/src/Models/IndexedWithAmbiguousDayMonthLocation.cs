/*
 * Subclasses of IndexedLocation that tag a date's location by its format: European, American or
 * with a written month. Each has a constructor from raw page coordinates and one that converts an
 * existing location, and both set IndexType to Date whatever the source had.
 */
using IxdeLia.Index.Processor.Interfaces;

namespace IxdeLia.Index.Processor.Models
{
    public class IndexedEuropeanDateLocation : IndexedLocation
    {
        public IndexedEuropeanDateLocation(IDocument document, int pageNumber, float left, float top, float width, float height)
            : base(document, pageNumber, left, top, width, height, IndexType.Date)
        { }
        /// <summary>
        /// Rebuilds from the source's document, page and box, then copies Text, SerializationId and
        /// Next; Angle is not copied here, so it keeps its default of 0.
        /// </summary>
        public IndexedEuropeanDateLocation(IndexedLocation loc)
            : base(loc.Document, loc.PageNumber, loc.Left, loc.Top, loc.Width, loc.Height, IndexType.Date)
        {
            Text = loc.Text;
            SerializationId = loc.SerializationId;
            Next = loc.Next;
        }
    }

    public class IndexedAmericanDateLocation : IndexedLocation
    {
        public IndexedAmericanDateLocation(IDocument document, int pageNumber, float left, float top, float width, float height)
            : base(document, pageNumber, left, top, width, height, IndexType.Date)
        { }
        /// <summary>
        /// Same conversion as the European variant: the source's IndexType is replaced by Date and
        /// Angle starts at 0.
        /// </summary>
        public IndexedAmericanDateLocation(IndexedLocation loc)
            : base(loc.Document, loc.PageNumber, loc.Left, loc.Top, loc.Width, loc.Height, IndexType.Date)
        {
            Text = loc.Text;
            SerializationId = loc.SerializationId;
            Next = loc.Next;
        }
    }

    public class IndexedWrittenMonthDateLocation : IndexedLocation 
    {
        public IndexedWrittenMonthDateLocation(IDocument document, int pageNumber, float left, float top, float width, float height)
            : base(document, pageNumber, left, top, width, height, IndexType.Date)
        { }
        /// <summary>
        /// Same conversion again; only the resulting type differs, which is what tells a
        /// written-month date apart.
        /// </summary>
        public IndexedWrittenMonthDateLocation(IndexedLocation loc)
            : base(loc.Document, loc.PageNumber, loc.Left, loc.Top, loc.Width, loc.Height, IndexType.Date)
        {
            Text = loc.Text;
            SerializationId = loc.SerializationId;
            Next = loc.Next;
        }
    }
}
