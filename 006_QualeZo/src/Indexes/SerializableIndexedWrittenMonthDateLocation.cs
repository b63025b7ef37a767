using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using MessagePack;

namespace QualeZo.Indexes
{
    /// <summary>
    /// Class for Indexing a date where the month is written
    /// </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class SerializableIndexedWrittenMonthDateLocation : SerializableIndexedLocation
    {
        /// <summary>
        /// Create a new indexed date
        /// </summary>
        /// <param name="document"></param>
        /// <param name="pageNumber"></param>
        /// <param name="top"></param>
        /// <param name="left"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public SerializableIndexedWrittenMonthDateLocation(IDocument document, int pageNumber, float left, float top, float width, float height) : base(document, pageNumber, left, top, width, height, IndexType.Date) { }

        /// <summary>
        /// Copy an indexed location into an indexed date
        /// </summary>
        /// <param name="loc">Loc to copy</param>
        public SerializableIndexedWrittenMonthDateLocation(SerializableIndexedLocation loc) : base(loc.Document, loc.PageNumber, loc.Left, loc.Top, loc.Width, loc.Height, IndexType.Date)
        {
            // The copy does not take loc.Angle, so the new date location starts at Angle 0.
            // IndexType is always DATE.
            Text = loc.Text;
            SerializationId = loc.SerializationId;
            Next = loc.Next;
        }
    }
}
