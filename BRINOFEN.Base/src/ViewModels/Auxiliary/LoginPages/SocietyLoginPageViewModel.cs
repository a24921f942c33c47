using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels.Auxiliary.LoginPages
{
    /// <summary>
    /// Login through a society's own sign-in web page (the first SSO_HOST_URL). Once the member has signed
    /// in there, the page holds the auth server's reply for them in a hidden "authresponse" div; its user
    /// id and token are checked with the status call, and the member is stored or the failure shown as
    /// the credential login does it.
    /// </summary>
    public abstract class SocietyLoginPageViewModel : SILoginPageViewModel
    {
        private readonly IPageDialogService _dialogService;
        private bool _isLoading = true;

        protected SocietyLoginPageViewModel(INavigationService navigationService, Repository contentRepository,
            IEventAggregator eventAggregator, IAnalytics analytics, INetworkService networkService,
            IPageDialogService dialogService, IErrorLog errorLog)
            : base(navigationService, contentRepository, eventAggregator, analytics, networkService, dialogService, errorLog)
        {
            _dialogService = dialogService;
            SourceUrl = ((string)Application.Current.Resources["SSO_HOST_URL"]).Split(';')[0];
        }

        public string SourceUrl { get; }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public void DoWebViewNavigating(string url)
        {
            IsLoading = true;
        }

        public void DoWebViewNavigated()
        {
            IsLoading = false;
        }

        /// <summary>
        /// The reply of a credential sign-in; its login type is in Email, as the auth server gives it.
        /// </summary>
        public void CheckUserValidationSecret(string secret)
        {
            var authResponse = JsonConvert.DeserializeObject<AuthResponse>(secret);
            authResponse.LoginType = authResponse.Email;
            CheckAuthResponse(authResponse);
        }

        /// <summary>
        /// A status reply of "Invalid" (unknown user, wrong token, lapsed subscription) is no active subscription.
        /// </summary>
        protected async void CheckAuthResponse(AuthResponse authResponse)
        {
            var authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            var userStatus = await authService.CheckUserStatus(authResponse.UserId, authResponse.UserToken);
            if (userStatus.Permissions.Contains("Invalid"))
            {
                authResponse.Status = 0;
            }

            SaveNewUserData(authResponse, userStatus);
        }
    }
}
