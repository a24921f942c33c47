using SQLite;

namespace BRINOFEN.Base
{
    /// <summary>
    /// Platform service that opens the app's database (LocalSettings._dbFileName in app storage).
    /// </summary>
    public interface ISQLiteService
    {
        SQLiteConnection GetConnection();
    }
}
