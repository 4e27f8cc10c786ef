/*
 * Parses the header at the start of a GMD stream, reading its fields in a fixed order and leaving
 * the reader just past the header. If the first byte or the version does not match, it prints a
 * message and returns early, so the remaining fields stay zero.
 */
using System;
using System.IO;

namespace DD_gmdAs
{
    class DD_Header
    {

        public byte[] gmd;
        public int version;
        public int numOfHeaders;
        public int numOfString;
        public int positionOfStrings;
        public int sizeOfStrings;

        public int location;
        public long headerSize;

        public long sizeOfStrings_FilePOS;

        public DD_Header(BinaryReader br)
        {
            gmd = br.ReadBytes(4);

            if (gmd[0] != 'G') //아스키코드 'G' == '[71]'
            {
                Console.WriteLine("GMD 파일이 아닙니다.");
                return;
            }

            version = br.ReadInt32();

            if (version != 66049)
            {
                Console.WriteLine("Dragon's Dogma의 버전과 다릅니다.");
                return;
            }

            location = br.ReadInt32();

            br.ReadUInt64(); //8bytes 건너뜀

            numOfHeaders = br.ReadInt32();
            numOfString = br.ReadInt32();
            // Starts as the stored value plus 8 bytes per header entry; the header size is added
            // at the end, once it is known.
            positionOfStrings = br.ReadInt32() + numOfHeaders * 8;
            sizeOfStrings_FilePOS = br.BaseStream.Position;
            sizeOfStrings = br.ReadInt32();

            //File Path로 떼우기
            //WORD == 16bit(2byte)
            int FileName_size = br.ReadInt32();

            br.ReadBytes(FileName_size); //파일이름
            // Pads to an even offset: for example, position 31 skips one byte, so headerSize
            // becomes 32.
            while (br.BaseStream.Position % 2 != 0)
            {
                br.ReadByte();
            }

            headerSize = br.BaseStream.Position;

            positionOfStrings += (int)headerSize;

        }

    }
}
