/*
 * Tests GMD.Build on GMD files built in memory. Strings found in the gmd.txt table get their
 * Korean text, and every other string and byte stays the same. Files that the header check rejects
 * are left untouched. MakeGmd builds both the input and the expected output, so the whole-file
 * comparison also checks the rewritten strings-size field and the copied trailer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DD_gmdAs;
using Xunit;

namespace DD.Tests
{
    public class GMDTests
    {
        /// <summary>
        /// Bytes after the strings, which Build must copy unchanged behind the rewritten strings.
        /// </summary>
        private static readonly byte[] trailer = { 0xAA, 0xBB, 0xCC };

        // A GMD file laid out as DD_Header reads it: header, file name padded to an even offset,
        // one 8-byte entry a string, a label block, the strings, then the trailer.
        private static byte[] MakeGmd(params string[] strings)
        {
            byte[] labels = Encoding.UTF8.GetBytes("label_a\0label_b\0");
            byte[] text = strings.SelectMany(s => Encoding.UTF8.GetBytes(s + "\0")).ToArray();
            byte[] name = Encoding.UTF8.GetBytes("test_jpn");
            MemoryStream file = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(file);
            bw.Write(Encoding.ASCII.GetBytes("GMD\0"));
            bw.Write(66049);
            bw.Write(0);
            bw.Write(0L);
            bw.Write(strings.Length);
            bw.Write(strings.Length);
            bw.Write(labels.Length);
            // The strings size; the expected file carries the larger UTF-8 length of the Korean
            // text here, so Build must rewrite this field.
            bw.Write(text.Length);
            bw.Write(name.Length + 1);
            bw.Write(name);
            // The name's zero, then one byte of padding to an even offset.
            bw.Write((short)0);
            for (int i = 0; i < strings.Length; i++)
            {
                bw.Write(i);
                bw.Write(i * 8);
            }
            bw.Write(labels);
            bw.Write(text);
            bw.Write(trailer);
            return file.ToArray();
        }

        private static string WriteTemp(byte[] data)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void BuildPutsTheKoreanStringsInAndLeavesOtherFilesAlone()
        {
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Korean_temp");
            // One pair with a CRLF ending: the constructor splits on both '\r' and '\n' and drops
            // empty pieces, so the table holds one entry.
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Korean_temp/gmd.txt", "Loading...\t불러오는 중...\r\n");
            GMD gmd = new GMD();

            string gmdFile = WriteTemp(MakeGmd("Game saved.", "Loading...", "Quest accepted."));
            gmd.Build(gmdFile);
            Assert.Equal(MakeGmd("Game saved.", "불러오는 중...", "Quest accepted."), File.ReadAllBytes(gmdFile));

            byte[] otherVersion = MakeGmd("Loading...");
            // Changes one byte of the value written right after the magic, so Build must leave
            // this file byte for byte as it was.
            otherVersion[5] = 0;
            foreach (byte[] notGmd in new[] { Encoding.ASCII.GetBytes("not a gmd file"), otherVersion })
            {
                string other = WriteTemp(notGmd);
                gmd.Build(other);
                Assert.Equal(notGmd, File.ReadAllBytes(other));
            }
        }
    }
}
