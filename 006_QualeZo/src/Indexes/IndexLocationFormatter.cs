/*
 * Writes an IndexedLocation as a fixed nine-element MessagePack array of its plain fields and
 * reads it back as a base IndexedLocation. Links, document and subtype are not written, and the
 * owning index restores them separately. Reading accepts shorter arrays, leaving the missing
 * trailing fields at their defaults, and skips any elements beyond the ninth.
 */
using IxdeLia.Index.Processor.Models;
using MessagePack;
using MessagePack.Formatters;

namespace QualeZo.Indexes
{
    public class IndexLocationFormatter : IMessagePackFormatter<IndexedLocation>
    {
        public static IndexLocationFormatter Instance { get; } = new IndexLocationFormatter();

        public void Serialize(ref MessagePackWriter writer, IndexedLocation value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            // The element order here must match the read order in ReadIndexedLocation, so new
            // fields can only be appended at the end.
            writer.WriteArrayHeader(9);

            writer.Write(value.PageNumber);
            writer.Write(value.Top);
            writer.Write(value.Left);
            writer.Write(value.Width);
            writer.Write(value.Height);
            writer.Write((int)value.IndexType);
            writer.Write(value.Text);

            writer.Write(value.SerializationId);
            writer.Write(value.Angle);
        }

        public IndexedLocation Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // DepthStep counts one nesting level against the options' maximum depth, and the
            // decrement after reading undoes it.
            options.Security.DepthStep(ref reader);
            var res = ReadIndexedLocation(ref reader);
            reader.Depth--;
            return res;
        }

        private IndexedLocation ReadIndexedLocation(ref MessagePackReader reader)
        {
            var res = new IndexedLocation();
            int length = reader.ReadArrayHeader();
            if (length == 0)
                return res;

            res.PageNumber = reader.ReadInt32();
            if (length == 1)
                return res;

            // Top, Left, Width and Height are written as floats and read through ReadDouble, which
            // also accepts float32 values, and are then narrowed back to float.
            res.Top = (float)reader.ReadDouble();
            if (length == 2)
                return res;

            res.Left = (float)reader.ReadDouble();
            if (length == 3)
                return res;

            res.Width = (float)reader.ReadDouble();
            if (length == 4)
                return res;

            res.Height = (float)reader.ReadDouble();
            if (length == 5)
                return res;

            res.IndexType = (IndexType)reader.ReadInt32();
            if (length == 6)
                return res;

            res.Text = reader.ReadString();
            if (length == 7)
                return res;

            res.SerializationId = reader.ReadInt32();
            if (length == 8)
                return res;

            res.Angle = reader.ReadInt32();
            if (length == 9)
                return res;

            // Extra elements are skipped one by one so that the reader ends up positioned after
            // this array.
            for (int i = 9; i < length; i++)
            {
                reader.Skip();
            }

            return res;
        }
    }
}
