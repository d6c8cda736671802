using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Rebar.Util
{
    /// <summary>
    /// A read that does not fit its segment, or a segment ended before it was read to its end. The
    /// stream is already positioned at the segment's end, so the next segment can be read.
    /// </summary>
    public class SegmentException : IOException
    {
        public SegmentException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Writes Java DataOutputStream's format: big-endian numbers, and strings as modified UTF-8
    /// after a 2-byte length.
    /// </summary>
    public class ExtendedDataOutputStream : IDisposable
    {
        private readonly Stream stream;

        public ExtendedDataOutputStream(Stream stream)
        {
            this.stream = stream;
        }

        public void Write(byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        public void WriteByte(int value)
        {
            stream.WriteByte((byte)value);
        }

        public void WriteInt(int value)
        {
            WriteBigEndian((ulong)(uint)value, 4);
        }

        public void WriteLong(long value)
        {
            WriteBigEndian((ulong)value, 8);
        }

        /// <summary>
        /// The low 32 bits, as 4 bytes.
        /// </summary>
        public void WriteUnsignedInt(long value)
        {
            WriteBigEndian((ulong)value & 0xFFFFFFFFUL, 4);
        }

        public void WriteUnsignedLong(ulong value)
        {
            WriteBigEndian(value, 8);
        }

        /// <summary>
        /// Throws IOException when the encoded string is longer than 65535 bytes.
        /// </summary>
        public void WriteUTF(string text)
        {
            var bytes = new List<byte>(text.Length + 2);
            bytes.Add(0);
            bytes.Add(0);
            foreach (char c in text)
            {
                if (c >= 0x0001 && c <= 0x007F)
                {
                    bytes.Add((byte)c);
                }
                else if (c <= 0x07FF)
                {
                    bytes.Add((byte)(0xC0 | (c >> 6)));
                    bytes.Add((byte)(0x80 | (c & 0x3F)));
                }
                else
                {
                    bytes.Add((byte)(0xE0 | (c >> 12)));
                    bytes.Add((byte)(0x80 | ((c >> 6) & 0x3F)));
                    bytes.Add((byte)(0x80 | (c & 0x3F)));
                }
            }
            int length = bytes.Count - 2;
            if (length > 0xFFFF)
                throw new IOException("Encoded string too long: " + length + " bytes");
            bytes[0] = (byte)(length >> 8);
            bytes[1] = (byte)length;
            Write(bytes.ToArray());
        }

        public void Flush()
        {
            stream.Flush();
        }

        /// <summary>
        /// Flushes and closes the underlying stream.
        /// </summary>
        public void Close()
        {
            stream.Close();
        }

        public void Dispose()
        {
            Close();
        }

        private void WriteBigEndian(ulong value, int count)
        {
            var bytes = new byte[count];
            for (int i = count - 1; i >= 0; i--)
            {
                bytes[i] = (byte)value;
                value >>= 8;
            }
            Write(bytes);
        }
    }

    /// <summary>
    /// Reads what ExtendedDataOutputStream (or Java's DataOutputStream) writes. BeginSegment limits
    /// the reads that follow to a number of bytes until EndSegment; segments may nest.
    /// </summary>
    public class ExtendedDataInputStream
    {
        private readonly Stream stream;
        private readonly Stack<long> segmentEnds = new Stack<long>();
        private long position;

        public ExtendedDataInputStream(Stream stream)
        {
            this.stream = stream;
        }

        public Stream BaseStream
        {
            get { return stream; }
        }

        public byte ReadByte()
        {
            return Take(1)[0];
        }

        public int ReadInt()
        {
            return (int)ReadBigEndian(4);
        }

        public long ReadLong()
        {
            return (long)ReadBigEndian(8);
        }

        public long ReadUnsignedInt()
        {
            return (long)ReadBigEndian(4);
        }

        public ulong ReadUnsignedLong()
        {
            return ReadBigEndian(8);
        }

        /// <summary>
        /// Fills the whole buffer or throws.
        /// </summary>
        public void ReadFully(byte[] buffer)
        {
            byte[] bytes = Take(buffer.Length);
            Array.Copy(bytes, buffer, bytes.Length);
        }

        public string ReadUTF()
        {
            int length = (int)ReadBigEndian(2);
            byte[] bytes = Take(length);
            var text = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                int b = bytes[i];
                if (b < 0x80)
                {
                    text.Append((char)b);
                }
                else if ((b & 0xE0) == 0xC0 && i + 1 < length)
                {
                    text.Append((char)(((b & 0x1F) << 6) | (bytes[++i] & 0x3F)));
                }
                else if ((b & 0xF0) == 0xE0 && i + 2 < length)
                {
                    text.Append((char)(((b & 0x0F) << 12) | ((bytes[i + 1] & 0x3F) << 6) | (bytes[i + 2] & 0x3F)));
                    i += 2;
                }
                else
                {
                    throw new IOException("Malformed modified UTF-8 at byte " + i);
                }
            }
            return text.ToString();
        }

        public void BeginSegment(int length)
        {
            if (length < 0 || length > GetSegmentLengthRemaining())
                throw new SegmentException("Segment of " + length + " bytes does not fit in " + GetSegmentLengthRemaining());
            segmentEnds.Push(position + length);
        }

        /// <summary>
        /// Throws SegmentException when bytes were left unread; the segment is ended either way.
        /// </summary>
        public void EndSegment()
        {
            if (segmentEnds.Count == 0)
                throw new InvalidOperationException("No segment to end");
            int left = GetSegmentLengthRemaining();
            if (left > 0)
            {
                SkipToEndOfSegment();
                segmentEnds.Pop();
                throw new SegmentException("Segment ended with " + left + " bytes unread");
            }
            segmentEnds.Pop();
        }

        /// <summary>
        /// Bytes left in the current segment; outside any segment, int.MaxValue.
        /// </summary>
        public int GetSegmentLengthRemaining()
        {
            return segmentEnds.Count == 0 ? int.MaxValue : (int)(segmentEnds.Peek() - position);
        }

        public void SkipToEndOfSegment()
        {
            if (segmentEnds.Count > 0)
                Read(GetSegmentLengthRemaining());
        }

        private ulong ReadBigEndian(int count)
        {
            ulong value = 0;
            foreach (byte b in Take(count))
                value = (value << 8) | b;
            return value;
        }

        /// <summary>
        /// A read past the current segment skips to its end, ends it and throws SegmentException.
        /// </summary>
        private byte[] Take(int count)
        {
            int left = GetSegmentLengthRemaining();
            if (count > left)
            {
                SkipToEndOfSegment();
                segmentEnds.Pop();
                throw new SegmentException("Read of " + count + " bytes past the segment's end (" + left + " left)");
            }
            return Read(count);
        }

        private byte[] Read(int count)
        {
            var bytes = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(bytes, done, count - done);
                if (n <= 0)
                    throw new EndOfStreamException();
                done += n;
            }
            position += count;
            return bytes;
        }
    }
}
