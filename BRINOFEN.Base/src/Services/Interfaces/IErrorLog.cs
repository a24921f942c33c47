using System.Threading.Tasks;

namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// Reports errors to the error-log server, keeping them in the local ErrorLog table when the
    /// post fails, and packs the local log for a support e-mail.
    /// </summary>
    public interface IErrorLog
    {
        /// <summary>
        /// "OK" when the server took the error, otherwise "Not OK" after it was logged locally.
        /// </summary>
        Task<string> PostErrorMessage(Repository contentRepository, string exceptionMessage, string stackTrace);

        /// <summary>
        /// The path of a zip holding the user's records and the local error log.
        /// </summary>
        Task<string> BuildLogFile(Repository contentRepository);
    }
}
