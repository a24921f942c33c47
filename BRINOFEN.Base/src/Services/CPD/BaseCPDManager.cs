/*
 * Keeps the content repository passed in and reports that CPD is not supported by this manager.
 */
using BRINOFEN.Base.Services.Interfaces;

namespace BRINOFEN.Base.Services.CPD
{
    public partial class BaseCPDManager : ICPDManager
    {
        private readonly Repository _contentRepository;

        public BaseCPDManager(Repository contentRepository)
        {
            _contentRepository = contentRepository;
        }

        public bool SupportCPD()
        {
            return false;
        }
    }
}
