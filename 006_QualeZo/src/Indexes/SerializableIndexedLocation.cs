/*
 * Location of one indexed piece of text on a page, made storable with MessagePack. The Key
 * attributes fix each member's position in the serialized array, so changing or reusing a number
 * breaks reading data that was written earlier. Document and Next are not serialized and come back
 * null after deserialization until the caller sets them again. Right and Bottom are computed from
 * the stored box and are not written either.
 */
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using MessagePack;
using System;

namespace QualeZo.Indexes
{
    /// <summary> Serializable indexed location, adapted to allow easier (de)serialization and limit the references </summary>
    [MessagePackObject(keyAsPropertyName: false)]
    public class SerializableIndexedLocation
    {
        [IgnoreMember]
        public IDocument Document { get; set; }

        [IgnoreMember]
        public SerializableIndexedLocation Next { get; set; }

        /// <summary>
        /// The page number and the four box values below fix where the text sits. Right is Left
        /// plus Width, so a box with Left 10 and Width 5 gives Right 15.
        /// </summary>
        [Key(0)]
        public int PageNumber { get; set; }

        [Key(1)]
        public float Top { get; set; }

        [Key(2)]
        public float Left { get; set; }

        [Key(3)]
        public float Width { get; set; }

        [Key(4)]
        public float Height { get; set; }

        [IgnoreMember]
        public float Right => Left + Width;

        [IgnoreMember]
        public float Bottom => Top + Height;
        [Key(5)]
        public IndexType IndexType { get; set; }

        [Key(6)]
        public string Text { get; set; }

        [Key(7)]
        public int SerializationId { get; set; }

        [Key(8)]
        public int Angle { get; set; }

        /// <summary>
        /// Used by MessagePack when deserializing; it sets no members, leaving every one at its
        /// default.
        /// </summary>
        [SerializationConstructor]
        public SerializableIndexedLocation()
        {

        }

        /// <summary>
        /// Create a new indexed location
        /// </summary>
        /// <param name="document"></param>
        /// <param name="pageNumber"></param>
        /// <param name="top"></param>
        /// <param name="left"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="indexType"></param>
        public SerializableIndexedLocation(IDocument document, int pageNumber, float left, float top, float width, float height, IndexType indexType)
        {
            // Text, SerializationId and Angle are not set here and stay null, 0 and 0.
            Document = document;
            PageNumber = pageNumber;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            IndexType = indexType;
        }

        /// <summary>
        /// Copy an indexed location
        /// </summary>
        /// <param name="loc">Loc to copy</param>
        public SerializableIndexedLocation(SerializableIndexedLocation loc)
        {
            // Copies the Document and Next references rather than the objects they point to, so
            // the copy links into the same chain as the source.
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
