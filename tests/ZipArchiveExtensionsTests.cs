/*
 * Tests the ExtractToDirectory(folder, true) call on a ZipArchive. An existing file must be fully
 * replaced. An entry whose path leaves the folder must throw an IOException and write nothing.
 */
using System.IO;
using System.IO.Compression;
using DD_arc;
using Xunit;

namespace DD.Tests
{
    public class ZipArchiveExtensionsTests
    {
        private static ZipArchive Zip(string entryName, string text)
        {
            MemoryStream data = new MemoryStream();
            // leaveOpen keeps data usable after this archive is disposed and its directory
            // written, so it can be rewound and reopened for reading.
            using (ZipArchive zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entryName).Open()))
            {
                writer.Write(text);
            }
            data.Position = 0;
            return new ZipArchive(data);
        }

        [Fact]
        public void ExistingFileIsReplacedByTheEntry()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // The old text is longer, so leftover bytes would show if the file were not truncated.
            File.WriteAllText(Path.Combine(folder, "gmd.txt"), "old table, longer than the new one");

            Zip("gmd.txt", "new table").ExtractToDirectory(folder, true);

            Assert.Equal("new table", File.ReadAllText(Path.Combine(folder, "gmd.txt")));
        }

        [Fact]
        public void EntryOutsideTheFolderThrowsAndWritesNothing()
        {
            string parent = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string folder = Directory.CreateDirectory(Path.Combine(parent, "out")).FullName;

            // The path resolves to a sibling whose name begins with "out", which a plain
            // string-prefix check against the folder would accept.
            Assert.Throws<IOException>(() => Zip("../out2/evil.txt", "evil").ExtractToDirectory(folder, true));

            Assert.Equal(new[] { folder }, Directory.GetFileSystemEntries(parent));
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }
    }
}
