// Replacement for the outside zlib library that ComExt.cs imports as System.Zlib: the checksums
// and the zlib-format streams that ComExt calls, handed on to System.IO.Hashing and
// System.IO.Compression.ZLibStream.
using System.IO;
using System.IO.Compression;

namespace System.Zlib
{
    public static class Zlib
    {
        /// <summary>
        /// The standard CRC-32 of zlib.
        /// </summary>
        public static uint Crc32(byte[] buf)
        {
            return IO.Hashing.Crc32.HashToUInt32(buf);
        }

        /// <summary>
        /// Adler-32 continued from adler over len bytes of buf from index; a null buf gives the
        /// start value 1.
        /// </summary>
        public static uint Adler32(uint adler, byte[] buf, uint index, uint len)
        {
            if (buf == null)
            {
                return 1;
            }
            uint a = adler & 0xFFFF;
            uint b = adler >> 16;
            for (uint i = index; i < index + len; i++)
            {
                a = (a + buf[i]) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }

    /// <summary>
    /// A write-only stream that writes zlib-format compressed data into the given stream.
    /// </summary>
    public class ZStreamWriter : ZStream
    {
        public ZStreamWriter(Stream stream) : base(new ZLibStream(stream, CompressionMode.Compress, true))
        {
        }

        /// <summary>
        /// Finishes the compressed data and leaves the given stream open.
        /// </summary>
        public void WriteToEnd()
        {
            Inner.Dispose();
        }
    }

    /// <summary>
    /// A read-only stream that inflates zlib-format data read from the given stream.
    /// </summary>
    public class ZLibStreamReader : ZStream
    {
        public ZLibStreamReader(Stream stream) : base(new ZLibStream(stream, CompressionMode.Decompress))
        {
        }
    }

    /// <summary>
    /// Hands every stream call on to a ZLibStream.
    /// </summary>
    public abstract class ZStream : Stream
    {
        protected readonly ZLibStream Inner;

        protected ZStream(ZLibStream inner)
        {
            Inner = inner;
        }

        public override bool CanRead => Inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => Inner.CanWrite;
        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }
        public override void Flush() => Inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => Inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => Inner.Write(buffer, offset, count);
    }
}
