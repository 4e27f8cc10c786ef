/*
 * Reads one entry as two 32-bit numbers from the table and its text from a separate string area.
 * The shared stringPos cursor moves past each string, so entries must be read in order, while the
 * table position is restored after each read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DD_gmdAs
{
    class TextData
    {
        public UInt32 num;
        public UInt32 id_UInt;
        public string id_Text;

        public TextData(BinaryReader br, ref long stringPos)
        {
            num = br.ReadUInt32();
            id_UInt = br.ReadUInt32();


            long nextEntry = br.BaseStream.Position;

            br.BaseStream.Position = stringPos;

            id_Text = ReadToEnd_UTF8(br);


            stringPos = br.BaseStream.Position;
            br.BaseStream.Position = nextEntry;
        }

        private string ReadToEnd_UTF8(BinaryReader br)
        {
            var byteList = new List<byte>();
            try
            {
                // Stops after a zero byte or at the end of the stream, keeping whatever bytes were
                // read.
                do
                {
                    byteList.Add(br.ReadByte());
                } while (byteList.Last() != 0);

            }
            catch (EndOfStreamException) { }

            byte[] bytes = byteList.ToArray();

            // Drops the zero terminator so it is not decoded into the text.
            if (bytes.Last() == 0)
            {
                byte[] trimmed = new byte[bytes.Length - 1];
                for (int i = 0; i < bytes.Length - 1; i++)
                {
                    trimmed[i] = bytes[i];
                }
                bytes = trimmed;
            }
            return Encoding.UTF8.GetString(bytes);
        }

    }
}
