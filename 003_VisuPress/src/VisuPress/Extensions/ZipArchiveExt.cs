using System.IO;
using System.IO.Compression;

namespace VisuPress
{
    public static class ZipArchiveExt
    {
        /// <summary>
        /// Adds a file, or a folder with everything below it, to the archive under entryPath. A
        /// folder keeps its own name: folder "a" holding "b.txt" becomes the entry "entryPath/a/b.txt".
        /// </summary>
        public static void CreateEntryFromAny(this ZipArchive archive, string sourcePath, CompressionLevel compressionLevel, string entryPath = "")
        {
            string entryName = string.IsNullOrEmpty(entryPath) ? Path.GetFileName(sourcePath) : entryPath + "/" + Path.GetFileName(sourcePath);

            if (Directory.Exists(sourcePath))
            {
                foreach (string childPath in Directory.GetFileSystemEntries(sourcePath))
                {
                    archive.CreateEntryFromAny(childPath, compressionLevel, entryName);
                }
            }
            else
            {
                archive.CreateEntryFromFile(sourcePath, entryName, compressionLevel);
            }
        }
    }
}
