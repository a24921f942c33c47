using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace BRINOFEN.Base.Services
{
    /// <summary>
    /// Zip archives in app storage; folders are relative to it, as in FileManager.
    /// </summary>
    public static class Compression
    {
        /// <summary>
        /// Unzips folder/zipName into destinationFolder, keeping the archive's subfolders and
        /// replacing existing files. False, not an exception, when the archive cannot be read.
        /// </summary>
        public static bool Extract(string folder, string zipName, string destinationFolder)
        {
            try
            {
                var destination = FileManager.CreateDirectory(destinationFolder).Result;
                var root = Path.GetFullPath(destination) + Path.DirectorySeparatorChar;
                using (var archive = ZipFile.OpenRead(FileManager.GetLocalFilePath(folder, zipName).Result))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var path = Path.GetFullPath(Path.Combine(destination, entry.FullName));
                        // Entries that would land outside the destination are skipped.
                        if (!path.StartsWith(root, StringComparison.Ordinal))
                        {
                            continue;
                        }
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Zips folder/file into destinationFolder/zipName, replacing an older archive.
        /// </summary>
        public static Task<bool> Compress(string folder, string file, string zipName, string destinationFolder)
        {
            try
            {
                var zipPath = Path.Combine(FileManager.CreateDirectory(destinationFolder).Result, zipName);
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(FileManager.GetLocalFilePath(folder, file).Result, file);
                }
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }
    }
}
