// Stand-in for the zlib.NET library: only the members that the installer calls. The zlib data
// is inflated by System.IO.Compression.DeflateStream.
using System.IO;
using System.IO.Compression;

namespace zlib
{
    /// <summary>
    /// Reads the zlib data of source as its inflated bytes. Source is read whole and closed here.
    /// </summary>
    public class ZInputStream : BinaryReader
    {
        public ZInputStream(Stream source) : base(Inflate(source))
        {
        }

        // Skips the 2-byte zlib header; the deflate data ends before the Adler-32 trailer.
        private static Stream Inflate(Stream source)
        {
            source.ReadByte();
            source.ReadByte();
            MemoryStream inflated = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(source, CompressionMode.Decompress))
            {
                deflate.CopyTo(inflated);
            }
            inflated.Position = 0;
            return inflated;
        }
    }
}
