using BRINOFEN.Base.ViewModels.Auxiliary.LoginPages;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;

namespace BRINOFEN.Base.ViewModels.Auxiliary.User
{
    /// <summary>
    /// The current user's membership card, as the login and the status check store it with the user
    /// (the status reply's second feature, a MembershipCardData in JSON).
    /// </summary>
    public class MemberCardPageViewModel : BaseViewModel
    {
        public MemberCardPageViewModel(INavigationService navigationService, Repository contentRepository) : base(navigationService)
        {
            Card = JsonConvert.DeserializeObject<MembershipCardData>(contentRepository.GetCurrentUser()?.PermissionList ?? "{}");
            Title = "Membership card";
            ClosePage = new DelegateCommand(NavigateBack);
        }

        public MembershipCardData Card { get; }
        public DelegateCommand ClosePage { get; set; }
    }
}
