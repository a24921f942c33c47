/*
 * Implements the CPD manager with fixed answers: CPD unsupported, submission for review refused,
 * year 0, and nothing done on a successful submission.
 */
using BRINOFEN.Base.Services.Interfaces;
using System.Threading.Tasks;

namespace BRINOFEN.Base.Services.CPD
{
    public class VelvivikCPDManager : ICPDManager
    {
        public VelvivikCPDManager()
        {
        }

        public bool CanSubmitCPDForReview()
        {
            return false;
        }

        public async Task<int> SetCPDYear()
        {
            return 0;
        }

        public void SubmittedCPDSuccess()
        {
            return;
        }

        public bool SupportCPD()
        {
            return false;
        }
    }
}
