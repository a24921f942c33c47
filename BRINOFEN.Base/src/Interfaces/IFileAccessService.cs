namespace BRINOFEN.Base
{
    /// <summary>
    /// Platform file access with absolute paths. Its app storage folder is the one FileManager works
    /// in, so paths from FileManager.CreateDirectory can be passed to CopyFile.
    /// </summary>
    public interface IFileAccessService
    {
        /// <summary>
        /// The absolute path of fileName in app storage; for an empty name, the folder itself.
        /// </summary>
        string GetLocalFilePath(string fileName);

        /// <summary>
        /// Copies the bundled asset assetName to destinationPath only when no file is there yet.
        /// It runs on every repository construction, so it never overwrites the database in use.
        /// </summary>
        void CopyAssetsFile(string assetName, string destinationPath);

        /// <summary>
        /// Copies sourcePath to destinationPath, replacing an existing file; false when it fails.
        /// </summary>
        bool CopyFile(string sourcePath, string destinationPath);
    }
}
