/*
 * Two repository classes wrap SQLite-net connections from the Xamarin.Forms DependencyService: one
 * synchronous and one async. Each constructor first tries to copy the bundled database file from
 * app assets to a local path, and only then asks the service for a connection. Their methods catch
 * exceptions and return null, -1 or false instead. The sync WriteValue and the async
 * ExecuteScalarCommand also store the error message in a Settings row before returning. MXRepo
 * creates one shared Repository the first time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRINOFEN.Base.Models;
using PCLStorage;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRINOFEN.Base
{
    /// <summary>
    /// Synchronous access over one SQLite-net connection; most failures come back as null, -1 or
    /// false instead of exceptions, but Transaction rolls back and rethrows.
    /// </summary>
    public class BaseRepository
    {
        /// <summary>
        /// Assigned once in the constructor and used by every method, so all calls on one instance
        /// share a single connection.
        /// </summary>
        private readonly SQLiteConnection conn;

        public BaseRepository()
        {
            // The asset copy is attempted before the connection is requested, and the returned
            // path is discarded.
            InstantiateDatabase();
            
            conn = DependencyService.Get<ISQLiteService>().GetConnection();
        }

        /// <summary>
        /// Builds the destination path from the file name in LocalSettings, then copies the asset
        /// there. Any copy exception is swallowed, so construction goes on even when the copy
        /// fails.
        /// </summary>
        private string InstantiateDatabase()
        {
            //Get system resources
            IFileAccessService _fileAccessService = DependencyService.Get<IFileAccessService>();

            var _localSettings = new LocalSettings();

            // Database file name
            var _dbFileName = _localSettings._dbFileName;

            //Set path to the local database
            var destinationDbPath = _fileAccessService.GetLocalFilePath(_dbFileName);
            
            try
            {
                //Copy database from assets
                _fileAccessService.CopyAssetsFile(_dbFileName, destinationDbPath);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _fileAccessService = null;
            }

            return destinationDbPath;
        }

        public T GetObject<T>(string objectId) where T: IContentNode, new()
        {
            T queryObject;
            try
            {
                // First throws when no row has the given Id. The catch then turns that, or any
                // other error, into default(T), which is null when T is a reference type.
                queryObject =conn.Table<T>().Where(x => ((IContentNode)x).Id == objectId).First();
            }
            catch (Exception e)
            {
                queryObject = default(T);
            }

            return queryObject;
        }

        /// <summary>
        /// Args are bound to ? placeholders in the query text. A failure returns null rather than
        /// an empty list, so callers must check for null apart from zero rows.
        /// </summary>
        public List<T> GetQuery<T>(string query, params object[] args) where T : IContentNode, new()
        {
            List<T> queryResult;
            try
            {
                queryResult = conn.Query<T>(query, args);
            }
            catch (Exception e)
            {
                queryResult = null;
            }

            return queryResult;
        }

        /// <summary>
        /// Commands run in list order inside one transaction and are committed together. A failing
        /// command rolls the whole list back, so no transaction stays open, and its exception is
        /// rethrown to the caller.
        /// </summary>
        public void Transaction(List<string> commands)
        {
            conn.BeginTransaction();
            try
            {
                foreach (var command in commands)
                {
                    conn.Execute(command);
                }

                conn.Commit();
            }
            catch (Exception)
            {
                conn.Rollback();
                throw;
            }
        }

        
        /// <summary>
        /// Returns the row count from InsertOrReplace. On failure the message is written under the
        /// Settings key 'SQLError', replacing any earlier one, and -1 is returned.
        /// </summary>
        public int WriteValue(object writeObject)
        {
            try
            {
                return conn.InsertOrReplace(writeObject);
            }
            catch (Exception e)
            {
                var sqlLog =
                    "INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('SQLError', ?)";
                // This logging write is outside the try, so an exception here reaches the caller
                // instead of -1.
                conn.Execute(sqlLog, e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Unlike WriteValue, a failure here returns -1 without logging anything.
        /// </summary>
        public int InsertValue(object insertObject)
        {
            try
            {
                return conn.Insert(insertObject);
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        public int UpdateValue(object writeObject)
        {
            try
            {
                return conn.Update(writeObject);
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// The row to delete is matched by the object's primary key. -1 marks a failure, while 0
        /// means nothing matched.
        /// </summary>
        public int DeleteValue(IContentNode writeObject)
        {
            try
            {
                return conn.Delete(writeObject);
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns true once Execute completes and false on any exception. The affected row count
        /// is not returned.
        /// </summary>
        public Boolean ExecuteScalarCommand(string command, params object[] args)
        {
            try
            {
                conn.Execute(command, args);
                return true;
            }
            catch(Exception e)
            {
                return false;
            }
        }

    }

    /// <summary>
    /// Async counterpart that runs the same asset copy before obtaining its connection.
    /// </summary>
    public class BaseRepositoryAsync
    {
        private readonly SQLiteAsyncConnection conn;

        public BaseRepositoryAsync()
        {
            InstantiateDatabase();

            conn = DependencyService.Get<ISQLiteAsyncService>().GetConnectionAsync();
        }

        private string InstantiateDatabase()
        {
            //Get system resources
            IFileAccessService _fileAccessService = DependencyService.Get<IFileAccessService>();

            var _localSettings = new LocalSettings();

            // Database file name
            var _dbFileName = _localSettings._dbFileName;

            //Set path to the local database
            var destinationDbPath = _fileAccessService.GetLocalFilePath(_dbFileName);

            try
            {
                //Copy database from assets
                _fileAccessService.CopyAssetsFile(_dbFileName, destinationDbPath);
            }
            catch (Exception e)
            {
                
            }

            return destinationDbPath;
        }
        
        /// <summary>
        /// As in GetQuery, the task yields null on failure instead of an empty list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<T>> GetQueryAsync<T>(string query, params object[] args) where T : IContentNode, new()
        {
            List<T> queryResult;
            try
            {
                queryResult = await conn.QueryAsync<T>(query, args);
            }
            catch (Exception e)
            {
                queryResult = null;
            }

            return queryResult;
        }

        /// <summary>
        /// On failure the message is stored under the Settings key 'UpdateError'. An exception from
        /// that second write faults the returned task instead of yielding false.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> ExecuteScalarCommand(string command, params object[] args)
        {
            try
            {
                await conn.ExecuteAsync(command, args);
                return true;
            }
            catch (Exception e)
            {
                var sqlLog =
                    "INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('UpdateError', ?)";
                await conn.ExecuteAsync(sqlLog, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The task yields -1 when DeleteAsync throws, otherwise the count of deleted rows.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeleteValueAsync(IContentNode writeObject)
        {
            try
            {
                return await conn.DeleteAsync(writeObject);
            }
            catch (Exception e)
            {
                return -1;
            }
        }
    }

    public static partial class MXRepo
    {
        private static Repository repository;
        /// <summary>
        /// The first read creates the Repository, and later reads return that same instance.
        /// </summary>
        public static Repository Repository
        {
            get
            {
                if (repository == null)
                {
                    repository = new Repository();
                }
                return repository;
            }
        }
    }
}
