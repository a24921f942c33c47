using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;
using Prism.Navigation;

namespace BRINOFEN.Base.ViewModels.Auxiliary.User
{
    /// <summary>
    /// The current user's profile as stored on the device: the login's id and type, the details the
    /// user-data sync brings (name, e-mail, membership and registration numbers) and the CPD year.
    /// </summary>
    public class ProfilePageViewModel : BaseViewModel
    {
        public ProfilePageViewModel(INavigationService navigationService, Repository contentRepository) : base(navigationService)
        {
            User = contentRepository.GetCurrentUser();
            Title = "Profile";
            ClosePage = new DelegateCommand(NavigateBack);
        }

        public AppUser User { get; }
        public DelegateCommand ClosePage { get; set; }
    }
}
