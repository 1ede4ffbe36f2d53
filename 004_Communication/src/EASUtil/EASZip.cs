using System.IO;
using System.IO.Compression;

namespace EASUtil
{
    public static class EASZip
    {
        /// <summary>
        /// Adds (or replaces) a file in a zip archive, creating the archive when needed.
        /// The file is read shared, so a log still being written can be added.
        /// </summary>
        public static void AddFileToZip(string zipFileName, string fileName)
        {
            using (ZipArchive zip = ZipFile.Open(zipFileName, ZipArchiveMode.Update))
            using (FileStream source = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                string entryName = Path.GetFileName(fileName);
                // ZipArchive.CreateEntry would add a second entry with the same name, so any
                // existing entry is deleted first, which makes the new content replace it.
                ZipArchiveEntry old = zip.GetEntry(entryName);
                if (old != null)
                    old.Delete();
                using (Stream target = zip.CreateEntry(entryName).Open())
                    source.CopyTo(target);
            }
        }
    }
}
