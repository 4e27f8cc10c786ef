// Stand-in for the zlib.NET library: only the members that the installer calls. The deflate
// work is done by System.IO.Compression.DeflateStream, inside the zlib wrapper: a 2-byte header
// before the deflate data and the Adler-32 of the data after it.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    /// <summary>
    /// Created without a level, it inflates the zlib data written to it into target; created
    /// with a level, it deflates what is written to it into zlib data in target.
    /// </summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream target;
        private readonly bool compress;
        private Stream buffer;
        private uint adlerA = 1, adlerB = 0;
        private bool finished;

        public ZOutputStream(Stream target)
        {
            this.target = target;
            buffer = new MemoryStream();
        }

        public ZOutputStream(Stream target, int level)
        {
            this.target = target;
            compress = true;
            target.WriteByte(0x78);
            target.WriteByte(0x9C);
            buffer = new DeflateStream(target, CompressionLevel.Optimal, true);
        }

        public override void Write(byte[] data, int offset, int count)
        {
            if (compress)
            {
                for (int i = offset; i < offset + count; i++)
                {
                    adlerA = (adlerA + data[i]) % 65521;
                    adlerB = (adlerB + adlerA) % 65521;
                }
            }
            buffer.Write(data, offset, count);
        }

        public override void Flush()
        {
            target.Flush();
        }

        /// <summary>
        /// Writes all remaining output to target.
        /// </summary>
        public void finish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            if (compress)
            {
                buffer.Close();
                uint adler = (adlerB << 16) | adlerA;
                target.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
            }
            else
            {
                buffer.Position = 2;
                using (DeflateStream deflate = new DeflateStream(buffer, CompressionMode.Decompress))
                {
                    deflate.CopyTo(target);
                }
            }
            target.Flush();
        }

        public override void Close()
        {
            finish();
            target.Close();
            base.Close();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] data, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
