/*
 * Resolves where an image comes from, either a remote URL (optionally with a width query) or a
 * file under the local Images folder, and moves image archives and update files into that folder.
 * The static ImagesLocalPath is the shared anchor. The constructor or the first local lookup in
 * GetImageLocation fills it, and the copy methods build their destination paths from it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;


namespace BRINOFEN.Base.Services
{
	public class ImageHandler
	{
		/// <summary>
		/// Must be set before ExtractImagesInLocalFolder or ExtractUpdateImagesInLocalFolder runs,
		/// because both put it into destination paths.
		/// </summary>
		public static string ImagesLocalPath;
        private const string IMAGES_DIRECTORY = "Images";
        private const string IMAGE_DESTINATION_FILE = "resizedCopy.zip";
        
        static IFileAccessService fileAccessService = DependencyService.Get<IFileAccessService>();

        public ImageHandler()
        {
            ImagesLocalPath = FileManager.CreateDirectory(IMAGES_DIRECTORY).Result;
        }

		public static string GetImageLocation(string? imageLocation, int width = 0)
		{
            if (imageLocation == null)
                return string.Empty;

			string imageFromLocation = string.Empty;

			if (imageLocation.StartsWith("http"))
			{
				imageFromLocation = width > 0 ? imageLocation + string.Format("?w={0}", width) : imageLocation;
			}
			else
			{
				imageFromLocation = (ImagesLocalPath ?? (ImagesLocalPath = FileManager.CreateDirectory(IMAGES_DIRECTORY).Result)) + "/" + imageLocation;
			}

            return imageFromLocation;
		}

		/// <summary>
		/// Copies the archive into the images folder, extracts it there and deletes the archive.
		/// All three steps run even if an earlier one fails, and true means all three succeeded.
		/// </summary>
		public static async Task<bool> ExtractImagesInLocalFolder(string archiveFileName)
		{
            IFileAccessService fileService = DependencyService.Get<IFileAccessService>();
            bool didCopy     = fileService.CopyFile(archiveFileName, ImagesLocalPath + "/" + archiveFileName);
		    bool extractedFiles = Compression.Extract(IMAGES_DIRECTORY, archiveFileName, IMAGES_DIRECTORY);
            bool didDelFile     = await FileManager.DeleteFile(IMAGES_DIRECTORY, archiveFileName);

            return didCopy && extractedFiles && didDelFile;
        }

        /// <summary>
        /// Copies each file from the images subfolder of updateImagesFolder into ImagesLocalPath
        /// and returns how many copies succeeded. An exception while copying returns 0, even if
        /// some files were already copied.
        /// </summary>
        public async Task<int> ExtractUpdateImagesInLocalFolder(string updateImagesFolder)
        {
            IList<string> newImageFiles = await FileManager.GetFileListInSubFolder(updateImagesFolder, "images");

            try
            {
                string appPath = await FileManager.CreateDirectory(updateImagesFolder);
                int copiedCount = 0;
                
                foreach (string imageFile in newImageFiles)
                {
                    string sourceFile = appPath + "/images/" + imageFile;
                    string destinationFile = ImagesLocalPath + "/" + imageFile;
                    bool didCopy = fileAccessService.CopyFile(sourceFile, destinationFile);

                    if (didCopy)
                        copiedCount++;
                }
                return copiedCount;

            }
            catch (Exception)
            {
                // Copy failed
                return 0;
            }
        }

        /// <summary>
        /// Returns false when the file does not exist; otherwise returns the result of the delete.
        /// </summary>
        public static async Task<bool> DeleteImage(string fileName)
        {
            if (await FileManager.FileExists(IMAGES_DIRECTORY, fileName))
            {
                bool didDelete = await FileManager.DeleteFile(IMAGES_DIRECTORY, fileName);
                await FileManager.FileExists(IMAGES_DIRECTORY, fileName);

                return didDelete;
            }
            else
                return false;
        }

        /// <summary>
        /// Like ExtractImagesInLocalFolder but without the copy step, so the archive must already
        /// be in the Images folder.
        /// </summary>
        public static async Task<bool> ExtractExpansionImagesInLocalFolder(string archiveFileName)
        {
            bool extractedFiles = Compression.Extract(IMAGES_DIRECTORY, archiveFileName, IMAGES_DIRECTORY);
            bool didDelFile = await FileManager.DeleteFile(IMAGES_DIRECTORY, archiveFileName);
            return extractedFiles && didDelFile;
        }

    }

}
