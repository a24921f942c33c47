using System;
using System.IO;
using Android.App;
using BRINOFEN.Base;
using BrivoLin.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(FileAccessService))]
namespace BrivoLin.Droid
{
    /// <summary>
    /// Files in the app's files folder on the device (Context.FilesDir), the folder FileManager works in too.
    /// </summary>
    public class FileAccessService : IFileAccessService
    {
        public string GetLocalFilePath(string fileName)
        {
            return Path.Combine(Application.Context.FilesDir.AbsolutePath, fileName);
        }

        /// <summary>
        /// Copies the bundled asset once: an existing file (the database in use) is left as it is.
        /// </summary>
        public void CopyAssetsFile(string assetName, string destinationPath)
        {
            if (File.Exists(destinationPath))
            {
                return;
            }
            using (var asset = Application.Context.Assets.Open(assetName))
            using (var destination = File.Create(destinationPath))
            {
                asset.CopyTo(destination);
            }
        }

        public bool CopyFile(string sourcePath, string destinationPath)
        {
            try
            {
                File.Copy(sourcePath, destinationPath, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
