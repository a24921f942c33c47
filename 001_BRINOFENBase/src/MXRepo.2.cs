using SQLite;
using Xamarin.Forms;
using PCLStorage;
using BRINOFEN.Base;
using BRINOFEN.Base.Models;

namespace BRINOFEN.Base
{
    /// <summary>
    /// Lazily creates one Repository on first access; every later caller shares that instance.
    /// </summary>
    public static class MXRepo
    {
        private static Repository repository;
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
