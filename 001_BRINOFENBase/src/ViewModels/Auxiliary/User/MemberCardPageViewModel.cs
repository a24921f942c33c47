using System.Collections.Generic;
using System.Linq;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;
using Prism.Navigation;

namespace BRINOFEN.Base.ViewModels.Auxiliary.User
{
    /// <summary>
    /// The current user's membership card: the member and the card data the login stored with the user
    /// (the status reply's second feature, "_"-joined entries).
    /// </summary>
    public class MemberCardPageViewModel : BaseViewModel
    {
        public MemberCardPageViewModel(INavigationService navigationService, Repository contentRepository) : base(navigationService)
        {
            User = contentRepository.GetCurrentUser();
            CardEntries = (User?.PermissionList ?? string.Empty).Split(new[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            Title = "Membership card";
            ClosePage = new DelegateCommand(NavigateBack);
        }

        public AppUser User { get; }
        public List<string> CardEntries { get; }
        public DelegateCommand ClosePage { get; set; }
    }
}
