using System.Threading.Tasks;

namespace BRINOFEN.Base.Services.CPD
{
    /// <summary>
    /// CPD is not supported here, so there is no year to move on: submission is never allowed and
    /// the year is 0.
    /// </summary>
    public partial class BaseCPDManager
    {
        public bool CanSubmitCPDForReview()
        {
            return false;
        }

        public Task<int> SetCPDYear()
        {
            return Task.FromResult(0);
        }

        public void SubmittedCPDSuccess()
        {
        }
    }
}
