/*
 * Reads and writes one 80-byte archive entry record: a 64-byte name, type, compressed size, a
 * 3-byte size, the namesize byte and a 4-byte offset. The constructor reads a record at the
 * reader's position, and each WriteARC overload writes one at the writer's position with the
 * offset set to pos.
 */
using System.Linq;
using System.Text;
using System.IO;

namespace DD_arc
{
    class ARC
    {
        public string name;
        public uint type, zsize;
        public byte[] size;
        public byte namesize;
        public uint offset;

        public ARC(BinaryReader br)
        {
            // Every zero byte is dropped before decoding, not only the trailing padding.
            name = new string(Encoding.UTF8.GetChars(br.ReadBytes(64).Where(b => b != 0).ToArray()));
            type = br.ReadUInt32();
            zsize = br.ReadUInt32();
            size = br.ReadBytes(3);
            namesize = br.ReadByte();
            offset = br.ReadUInt32();
        }

        public void WriteARC(BinaryWriter bw, long pos)
        {
            // Pads the name to 64 bytes with zeros once its UTF-8 bytes run out, and any bytes
            // past 64 are not written.
            for(int i = 0; i < 64; i++)
            {
                try
                {
                    bw.Write(Encoding.UTF8.GetBytes(name)[i]);
                }
                catch (System.IndexOutOfRangeException)
                {
                    bw.Write((byte)0);
                }
            }
            bw.Write(type);
            bw.Write(zsize);
            bw.Write(size);
            bw.Write(namesize);
            bw.Write((uint)pos);
        }
        public void WriteARC(BinaryWriter bw, Stream file, Stream zlibfile, long pos)
        {
            for(int i = 0; i < 64; i++)
            {
                try
                {
                    bw.Write(Encoding.UTF8.GetBytes(name)[i]);
                }
                catch (System.IndexOutOfRangeException)
                {
                    bw.Write((byte)0);
                }
            }
            bw.Write(type);
            bw.Write((uint)zlibfile.Length);
            bw.Write((uint)file.Length);
            // Steps back over the high byte of the 4-byte length so namesize overwrites it,
            // keeping only the low three bytes: length 0x012345 is written as 45 23 01.
            bw.BaseStream.Position -= 1;
            bw.Write(namesize);
            bw.Write((uint)pos);
        }
    }
}
