/*
 * Adds nothing to SocietyLoginPageViewModel: the constructor only passes its services on, so this
 * login page behaves like the base one under its own type.
 */
using BRINOFEN.Base.Services.Interfaces;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;

namespace BRINOFEN.Base.ViewModels.Auxiliary.LoginPages
{
    public class CBBCLoginPageViewModel : SocietyLoginPageViewModel
    {
        public CBBCLoginPageViewModel(INavigationService navigationService, Repository contentRepository,
            IEventAggregator eventAggregator, IAnalytics analytics, INetworkService networkService,
            IPageDialogService dialogService, IErrorLog errorLog)
            : base(navigationService, contentRepository, eventAggregator, analytics, networkService, dialogService, errorLog)
        {
        }
    }
}
