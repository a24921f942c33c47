using SQLite;

namespace BRINOFEN.Base
{
    /// <summary>
    /// Platform service that opens the app's database for async access; same file and settings
    /// as ISQLiteService.
    /// </summary>
    public interface ISQLiteAsyncService
    {
        SQLiteAsyncConnection GetConnectionAsync();
    }
}
