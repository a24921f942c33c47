/*
 * Navigation-page view model that adds nothing beyond BaseViewModel.
 */
using Prism.Navigation;

namespace BRINOFEN.Base.ViewModels.MasterDetailRoot
{
    public class BaseNavigationPageViewModel : BaseViewModel
    {
        public BaseNavigationPageViewModel(INavigationService navigationService)
            : base(navigationService)
        { }
    }
}
