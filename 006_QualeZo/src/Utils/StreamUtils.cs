/*
 * Reads a whole stream into an exactly sized byte array. A seekable stream is read from position 0
 * and its original position is restored in the finally block, even when reading throws; a stream
 * that cannot seek is read from its current position.
 */
using System;
using System.IO;

namespace QualeZo.Utils
{
    public static class StreamUtils
    {
        public static byte[] ReadToEnd(Stream stream)
        {
            long originalPosition = 0;
            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each Read fills the unused tail of the buffer. When the buffer fills exactly,
                // one ReadByte probe checks for more data, and only then is the buffer doubled,
                // with the probed byte stored in the next slot.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims to the bytes actually read; e.g. 5000 bytes grow the buffer from 4096 to
                // 8192 and are then copied into a 5000-byte array, while exactly 4096 bytes return
                // the original buffer.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

    }
}
