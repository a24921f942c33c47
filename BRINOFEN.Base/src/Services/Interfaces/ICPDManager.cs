using System.Threading.Tasks;

namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// The CPD year rules of one organisation: whether CPD is offered, when a year may be submitted
    /// and how the years move on.
    /// </summary>
    public interface ICPDManager
    {
        bool SupportCPD();
        bool CanSubmitCPDForReview();

        /// <summary>
        /// Brings the stored active year up to date and returns the current year.
        /// </summary>
        Task<int> SetCPDYear();

        void SubmittedCPDSuccess();
    }
}
