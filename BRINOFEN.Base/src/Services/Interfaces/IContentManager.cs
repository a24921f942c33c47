using System.Threading.Tasks;
using BRINOFEN.Base.Models.Enums;

namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// Downloads the content data packs and stores them in the local database.
    /// </summary>
    public interface IContentManager
    {
        Task DownloadInitialDataPack(ContentPublishingType contentType);
        Task<bool> GetContent(string folderId);
        Task<bool> UpdateContent(bool checkForNewContetWhenDone = false);
        void CheckForNewContent();
        Task<bool> DeleteMasterFolder(string folderId);
    }
}
