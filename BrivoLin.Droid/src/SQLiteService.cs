/*
 * Registered as a Xamarin.Forms dependency, it opens a synchronous SQLite connection to the
 * database file named in LocalSettings, at the path FileAccessService resolves.
 */
using BRINOFEN.Base;
using BrivoLin.Droid;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(SQLiteService))]
namespace BrivoLin.Droid
{
    public class SQLiteService : ISQLiteService
    {
        #region ISQLiteService implementation

        public SQLiteConnection GetConnection()
        {
            var fileService = new FileAccessService();
            var localSettings = new LocalSettings();
            string dbPath = fileService.GetLocalFilePath(localSettings._dbFileName);
            // Each call builds a new connection; the true argument stores DateTime values as
            // ticks.
            return new SQLiteConnection(dbPath, true);
        }

        #endregion
    }
}
