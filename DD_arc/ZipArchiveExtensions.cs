/*
 * Adds an overwriting form of ZipArchive extraction. With overwrite false it hands off to the
 * library method; otherwise it resolves each entry's full path under the destination, rejects
 * paths that fall outside it, and replaces existing files.
 */
using System;
using System.IO.Compression;
using System.IO;
namespace DD_arc
{
    public static class ZipArchiveExtensions
    {
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            if (!overwrite)
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }
            // A null or empty destination means the current directory.
            string destinationPath = Path.GetFullPath(string.IsNullOrEmpty(destinationDirectoryName) ? Directory.GetCurrentDirectory() : destinationDirectoryName);
            // The trailing separator stops the prefix check from accepting a sibling folder, so
            // out does not match outside.
            if (!destinationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destinationPath += Path.DirectorySeparatorChar;
            }
            foreach (ZipArchiveEntry file in archive.Entries)
            {
                string completeFileName = Path.GetFullPath(Path.Combine(destinationPath, file.FullName));
                if (!completeFileName.StartsWith(destinationPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Extracting Zip entry would have resulted in a file outside the specified destination directory.");
                }
                // Directory entries have an empty Name, so only their folder is created.
                if(file.Name == "")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                // Passing true replaces a file that already exists.
                file.ExtractToFile(completeFileName, true);
            }
        }
    }
}
