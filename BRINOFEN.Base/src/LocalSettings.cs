namespace BRINOFEN.Base
{
    /// <summary>
    /// Local storage settings shared by the repositories and the platform SQLite services.
    /// </summary>
    public class LocalSettings
    {
        /// <summary>
        /// File name of the database: of the bundled asset and of its copy in app storage.
        /// </summary>
        public readonly string _dbFileName = "BrivoLin.db3";
    }
}
