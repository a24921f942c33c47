/*
 * Uses the shared society login flow and adds one entry point for a single sign-on reply that
 * arrives as a JSON string.
 */
using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Services.Interfaces;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;

namespace BRINOFEN.Base.ViewModels.Auxiliary.LoginPages
{
    public class RAeSLoginPageViewModel : SocietyLoginPageViewModel
    {
        public RAeSLoginPageViewModel(INavigationService navigationService, Repository contentRepository,
            IEventAggregator eventAggregator, IAnalytics analytics, INetworkService networkService,
            IPageDialogService dialogService, IErrorLog errorLog)
            : base(navigationService, contentRepository, eventAggregator, analytics, networkService, dialogService, errorLog)
        {
        }

        /// <summary>
        /// The reply of a single sign-on, which has no Email; it carries its own login type.
        /// </summary>
        public void CheckUserValidationSecretSSO(string secret)
        {
            // Newtonsoft maps the JSON onto AuthResponse, and the base CheckAuthResponse handles
            // the result. A JSON null literal gives null, and malformed JSON throws before the
            // check runs.
            CheckAuthResponse(JsonConvert.DeserializeObject<AuthResponse>(secret));
        }
    }
}
