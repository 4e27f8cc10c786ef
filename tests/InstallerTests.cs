/*
 * Runs the built DD_arc.exe under Mono in a fresh temp folder and inspects what it leaves behind.
 * The folder either holds a copy of the game tree or only the three program files. ReadArchive
 * parses an .arc file into entries with their stored bytes. Inflate, Payload and Bundled give the
 * expected contents to compare against.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DD_arc;
using Xunit;

namespace DD.Tests
{
    /// <summary>
    /// Runs the built installer as its users do, beside the stand-in game's executable.
    /// </summary>
    public class InstallerTests
    {
        private static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;

        private class Entry
        {
            public string name;
            public uint type, zsize, size, offset;
            public byte[] data;
        }

        private static List<Entry> ReadArchive(string path)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(File.ReadAllBytes(path)));
            // The first six bytes are skipped unread; a 16-bit entry count follows.
            br.ReadBytes(6);
            int count = br.ReadUInt16();
            List<Entry> entries = new List<Entry>();
            for (int i = 0; i < count; i++)
            {
                // Each table entry is 80 bytes: a zero-padded 64-byte name and four 32-bit fields.
                Entry entry = new Entry { name = Encoding.UTF8.GetString(br.ReadBytes(64)).TrimEnd('\0'), type = br.ReadUInt32(), zsize = br.ReadUInt32(), size = br.ReadUInt32(), offset = br.ReadUInt32() };
                // The table position is saved and restored around reading the entry's data at its
                // offset.
                long table = br.BaseStream.Position;
                br.BaseStream.Position = entry.offset;
                entry.data = br.ReadBytes((int)entry.zsize);
                br.BaseStream.Position = table;
                entries.Add(entry);
            }
            return entries;
        }

        // Inflates zlib data: the 2-byte header is skipped, the deflate data ends before the
        // checksum.
        private static byte[] Inflate(byte[] zlibData)
        {
            MemoryStream inflated = new MemoryStream();
            // Starts after the 2-byte zlib header; DeflateStream stops at the end of the deflate
            // data, so the checksum after it is never read.
            using (DeflateStream deflate = new DeflateStream(new MemoryStream(zlibData, 2, zlibData.Length - 2), CompressionMode.Decompress))
            {
                deflate.CopyTo(inflated);
            }
            return inflated.ToArray();
        }

        private static byte[] Payload(string name)
        {
            MemoryStream data = new MemoryStream();
            // Embedded resources of the assembly that defines ZipArchiveExtensions; a missing name
            // gives a null stream and this line throws.
            typeof(ZipArchiveExtensions).Assembly.GetManifestResourceStream("DD_arc." + name).CopyTo(data);
            return data.ToArray();
        }

        private static byte[] Bundled(string path)
        {
            MemoryStream data = new MemoryStream();
            new ZipArchive(new MemoryStream(Payload("rom.zip"))).GetEntry(path).Open().CopyTo(data);
            return data.ToArray();
        }

        private static string NewFolder(bool withGame)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            if (withGame)
            {
                string game = Path.Combine(bin, "game");
                foreach (string file in Directory.GetFiles(game, "*", SearchOption.AllDirectories))
                {
                    // The substring keeps its leading separator, so plain concatenation rebuilds
                    // the same relative path under the new folder.
                    string copy = folder + file.Substring(game.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
            }
            foreach (string file in new[] { "DD_arc.exe", "DD_gmdAs.dll", "zlib.dll" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(folder, file));
            }
            return folder;
        }

        private static string Run(string folder)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "DD_arc.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // Lets Mono resolve the installer's backslash paths and differing letter case on this
            // file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (Process installer = Process.Start(start))
            {
                // The installer gets no input at all.
                installer.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child while the test waits.
                string output = installer.StandardOutput.ReadToEnd();
                installer.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void InstallPatchesEveryListedArchive()
        {
            string folder = NewFolder(true);
            string rom = Path.Combine(folder, "nativePC", "rom");
            Dictionary<string, List<Entry>> before = new[] { "game_common.arc", "stage/st100.arc" }.ToDictionary(a => a, a => ReadArchive(Path.Combine(rom, a)));

            string output = Run(folder);

            // After the first of two archives the bar reports 0.5: 10 '#' blocks, "50%", then
            // nowFile/totalFiles as 1/2.
            Assert.Contains("50% 1/2", output);
            Assert.Contains("5. 한국어 패치가 완료되었습니다.", output);
            Assert.Equal(Payload("message.pck"), File.ReadAllBytes(Path.Combine(rom, "message", "message.pck")));
            Assert.False(Directory.Exists(Path.Combine(folder, "Korean_temp")));
            foreach (string archive in before.Keys)
            {
                List<Entry> after = ReadArchive(Path.Combine(rom, archive));
                Assert.Equal(before[archive].Select(e => e.name + e.type), after.Select(e => e.name + e.type));
                // Rewritten entries must sit back to back from where the first entry began, with
                // no gaps.
                long offset = before[archive][0].offset;
                foreach (Entry entry in after)
                {
                    Assert.Equal(offset, entry.offset);
                    Assert.Equal(entry.data.Length, (int)entry.zsize);
                    // Size is the inflated length OR 0x40000000; an entry inflating to 100 bytes
                    // must store 0x40000064.
                    Assert.Equal(0x40000000u | (uint)Inflate(entry.data).Length, entry.size);
                    offset += entry.zsize;
                }
                // The last entry ends exactly at the end of the file.
                Assert.Equal(offset, new FileInfo(Path.Combine(rom, archive)).Length);
            }

            List<Entry> common = ReadArchive(Path.Combine(rom, "game_common.arc"));
            Assert.Equal(Bundled("game_common/ui/message/common_message_jpn.gmd"), Inflate(common[0].data));
            string announce = Encoding.UTF8.GetString(Inflate(common[1].data));
            Assert.Contains("\0게임이 저장되었습니다.\0불러오는 중...\0Quest accepted.\0", announce);
            // Same content, possibly recompressed, so only the inflated bytes are compared.
            Assert.Equal(Inflate(before["game_common.arc"][2].data), Inflate(common[2].data));
            // This entry's stored bytes must be identical.
            Assert.Equal(before["game_common.arc"][3].data, common[3].data);
            Assert.Equal(Bundled("stage/st100/stage/st100/st100_jpn.gmd"), Inflate(ReadArchive(Path.Combine(rom, "stage", "st100.arc"))[0].data));
        }

        [Fact]
        public void OutsideTheGameFolderOnlyTheNoticeIsPrinted()
        {
            string folder = NewFolder(false);

            string output = Run(folder);

            Assert.Contains("5초 후 자동 종료됩니다", output);
            // Only the three copied program files remain; nothing was created.
            Assert.Equal(3, Directory.GetFileSystemEntries(folder).Length);
        }

        [Fact]
        public void ListedFileThatIsNotAnArchiveIsLeftAsItWas()
        {
            string folder = NewFolder(true);
            string archive = Path.Combine(folder, "nativePC", "rom", "game_common.arc");
            byte[] notArchive = Encoding.ASCII.GetBytes("not an archive file");
            File.WriteAllBytes(archive, notArchive);

            string output = Run(folder);

            Assert.Contains("It's not a ", output);
            Assert.Equal(notArchive, File.ReadAllBytes(archive));
        }
    }
}
