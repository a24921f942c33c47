using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.Services
{
    /// <summary>
    /// Files in app storage, the folder of IFileAccessService.GetLocalFilePath, named by a folder
    /// relative to it and a file name. The work is done synchronously and the tasks come back
    /// completed, so .Result is safe on every member.
    /// </summary>
    public static class FileManager
    {
        private static string LocalPath(string folder) =>
            Path.Combine(DependencyService.Get<IFileAccessService>().GetLocalFilePath(string.Empty), folder ?? string.Empty);

        private static string LocalPath(string folder, string file) => Path.Combine(LocalPath(folder), file);

        public static Task<bool> FileExists(string folder, string file) =>
            Task.FromResult(File.Exists(LocalPath(folder, file)));

        public static Task<string> ReadTextFile(string folder, string file) =>
            Task.FromResult(File.ReadAllText(LocalPath(folder, file), Encoding.UTF8));

        public static Task WriteTextFile(string folder, string file, string text)
        {
            Directory.CreateDirectory(LocalPath(folder));
            File.WriteAllText(LocalPath(folder, file), text, Encoding.UTF8);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates the folder when missing and replaces the file.
        /// </summary>
        public static Task WriteBinaryFile(string folder, string file, byte[] data)
        {
            Directory.CreateDirectory(LocalPath(folder));
            File.WriteAllBytes(LocalPath(folder, file), data);
            return Task.CompletedTask;
        }

        /// <summary>
        /// False when there was no such file or it could not be deleted.
        /// </summary>
        public static Task<bool> DeleteFile(string folder, string file)
        {
            try
            {
                var path = LocalPath(folder, file);
                if (!File.Exists(path))
                {
                    return Task.FromResult(false);
                }
                File.Delete(path);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Deletes the folder with everything in it; false when there was none or it failed.
        /// </summary>
        public static Task<bool> DeleteLocalPath(string folder)
        {
            try
            {
                var path = LocalPath(folder);
                if (!Directory.Exists(path))
                {
                    return Task.FromResult(false);
                }
                Directory.Delete(path, true);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }

        public static Task<string> GetLocalFilePath(string folder, string file) =>
            Task.FromResult(LocalPath(folder, file));

        /// <summary>
        /// Creates the folder when missing and returns its absolute path.
        /// </summary>
        public static Task<string> CreateDirectory(string folder) =>
            Task.FromResult(Directory.CreateDirectory(LocalPath(folder)).FullName);

        /// <summary>
        /// The file names (without path) in folder/subFolder; empty when it does not exist.
        /// </summary>
        public static Task<IList<string>> GetFileListInSubFolder(string folder, string subFolder)
        {
            var path = Path.Combine(LocalPath(folder), subFolder);
            IList<string> names = Directory.Exists(path)
                ? Directory.GetFiles(path).Select(Path.GetFileName).ToList()
                : new List<string>();
            return Task.FromResult(names);
        }
    }
}
