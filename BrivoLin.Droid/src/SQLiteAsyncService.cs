/*
 * Registered as a Xamarin.Forms dependency, it opens an async SQLite connection to the database
 * file named in LocalSettings, at the path FileAccessService resolves.
 */
using BRINOFEN.Base;
using BrivoLin.Droid;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(SQLiteAsyncService))]
namespace BrivoLin.Droid
{
    public class SQLiteAsyncService : ISQLiteAsyncService
    {
        #region ISQLiteAsyncService implementation

        public SQLiteAsyncConnection GetConnectionAsync()
        {
            var fileService = new FileAccessService();
            var localSettings = new LocalSettings();
            string dbPath = fileService.GetLocalFilePath(localSettings._dbFileName);
            // Each call builds a new connection; the true argument makes sqlite-net store DateTime
            // values as ticks.
            return new SQLiteAsyncConnection(dbPath, true);
        }

        #endregion
    }
}
