/*
 * Base for login screens: it checks connectivity and input, authenticates two trimmed credentials
 * through AuthService, then fetches the user's status and hands both results to the subclass's
 * SaveNewUserData. The Login command runs DoLogin, which awaits DoLoginAsync; a non-null response
 * leads to OnSuccess, while a null one has already been reported by an info page. Failures also
 * push an unsuccessful-login analytics event. Navigation with a "contactSupport" parameter opens
 * an email to that address instead.
 */
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels.MasterDetailRoot
{
    public abstract class BaseLoginPageViewModel : BaseViewModel
    {
        private bool _canLogin;
        private string _credentialOne;
        private string _credentialTwo;
        private string _firstLoginFieldName;
        private string _secondLoginFieldName;

        internal readonly Repository _contentRepository;
        internal readonly IEventAggregator _eventAggregator;
        private readonly IAnalytics _analytics;
        private readonly INetworkService _networkService;
        private readonly IPageDialogService _dialogService;
        internal readonly IErrorLog _errorLog;

        public DelegateCommand<string> SelectLoginType { get; set; }
        public DelegateCommand Login { get; set; }
        public DelegateCommand ClosePage { get; set; }

        public bool CanLogin
        {
            get => _canLogin;
            set => SetProperty(ref _canLogin, value);
        }

        public string CredentialOne
        {
            get => _credentialOne;
            set => SetProperty(ref _credentialOne, value);
        }

        public string CredentialTwo
        {
            get => _credentialTwo;
            set => SetProperty(ref _credentialTwo, value);
        }

        public string FirstLoginFieldName
        {
            get { return _firstLoginFieldName; }
            set { SetProperty(ref _firstLoginFieldName, value); }
        }

        public string SecondLoginFieldName
        {
            get { return _secondLoginFieldName; }
            set { SetProperty(ref _secondLoginFieldName, value); }
        }

        public BaseLoginPageViewModel(INavigationService navigationService, Repository contentRepository,
            IEventAggregator eventAggregator, IAnalytics analytics, INetworkService networkService,
            IPageDialogService dialogService, IErrorLog errorLog) : base(navigationService)
        {
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _analytics = analytics;
            _networkService = networkService;
            _errorLog = errorLog;
            _dialogService = dialogService;

            Login = new DelegateCommand(DoLogin);
            ClosePage = new DelegateCommand(DoClosePage);
            CanLogin = true;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The parameter value is treated as a mailto URI; see DoSendEmail for how each
            // platform uses it.
            if (parameters != null && parameters.ContainsKey("contactSupport"))
            {
                DoSendEmail((string)parameters["contactSupport"]);
            }
        }

        /// <summary>
        /// On iOS the "mailto:" prefix is stripped and the bare address goes to the platform
        /// IEmailService with an empty subject and body. On other platforms the whole URI is handed
        /// to the OS, so there it must be a valid absolute URI, or the Uri constructor throws.
        /// </summary>
        private void DoSendEmail(string email)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Get<IEmailService>().SendEmail(string.Empty, string.Empty, new string[] { email.Replace("mailto:", string.Empty) });
            }
            else
            {
                Device.OpenUri(new Uri(email));
            }
        }

        /// <summary>
        /// Goes back and also publishes index 0 on SetCarouselPositionByIndexEvent, so carousel
        /// subscribers return to their first item. The back navigation is not awaited before the
        /// event is published.
        /// </summary>
        internal virtual void DoClosePage()
        {
            _navigationService.GoBackAsync();
            _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);
        }

        /// <summary>
        /// Despite the name, this is also used for the empty-fields message; it just shows
        /// GenericInfoPage with the given title and message.
        /// </summary>
        private async void ShowNetworkError(string title, string message)
        {
            var navParams = new NavigationParameters
            {
                { "key_message", message},
                { "key_title", title}
            };

            await _navigationService.NavigateAsync("GenericInfoPage", navParams);
        }

        /// <summary>
        /// async void, so exceptions from DoLoginAsync or OnSuccess are not returned to the
        /// command. A null response means the user has already been shown why, and nothing more
        /// happens.
        /// </summary>
        internal async void DoLogin()
        {
            var authResponse = await DoLoginAsync();
            if (authResponse != null)
            {
                OnSuccess(authResponse);
            }
        }

        /// <summary>
        /// Returns null after showing an info page when offline, when either field is empty or when
        /// the server refuses the call; DoLogin treats null as "stop". Credentials are trimmed
        /// before they are sent.
        /// </summary>
        internal async virtual Task<AuthResponse> DoLoginAsync()
        {
            if (!_networkService.IsConnected())
            {
                ShowNetworkError("Offline", "You appear to be offline, please connect to the internet to login");
                return null;
            }

            if (string.IsNullOrWhiteSpace(CredentialOne) || string.IsNullOrWhiteSpace(CredentialTwo))
            {
                ShowNetworkError("Empty Fields", "Please fill in both fields in order to login.");
                return null;
            }

            // CanLogin is false while the server call runs so the UI can disable the button; it is
            // set back to true whether or not authentication succeeds.
            CanLogin = false;
            var authService = new AuthService(_contentRepository, _eventAggregator, _navigationService,
                _dialogService, _errorLog);
            AuthResponse authResponse = await authService.AuthenticateAndAuthorizeUser(CredentialOne.Trim(), CredentialTwo.Trim());

            CanLogin = true;
            if (authResponse == null)
            {
                // Only the null-response case reaches OnError; the offline and empty-field cases
                // return earlier with their own message.
                OnError(string.Empty);
            }

            return authResponse;
        }

        /// <summary>
        /// A second AuthService call fetches the user's status using the id and token from the
        /// successful response; only then does the subclass persist both.
        /// </summary>
        protected async void OnSuccess(AuthResponse authResponse)
        {
            var authService = new AuthService(_contentRepository, _eventAggregator, _navigationService,
                 _dialogService, _errorLog);
            var userStatus = await authService.CheckUserStatus(authResponse.UserId, authResponse.UserToken);

            SaveNewUserData(authResponse, userStatus);
        }

        /// <summary>
        /// Each concrete login page decides how to store the authenticated user and status.
        /// </summary>
        public abstract void SaveNewUserData(AuthResponse authResponse, UserStatusResponse userStatus);

        private async void OnError(string error)
        {
            // The failure is recorded before the info page is shown, whatever the credentials
            // hold.
            PushEvent(false);

            if (!string.IsNullOrEmpty(CredentialOne) && !string.IsNullOrEmpty(CredentialTwo))
            {
                var navParams = new NavigationParameters
                {
                    { "key_message", "We could not verify the credentials you have input. Please, try again." },
                    { "key_title", "Problems logging in?" }
                };

                // These resource keys must exist in the application resources as bool and string;
                // the direct casts fail otherwise. Each flag adds that action's title and
                // parameter to the info page.
                if ((bool)Application.Current.Resources["HasPrimaryAction"])
                {
                    navParams.Add("HasPrimaryAction", true);
                    navParams.Add("PrimaryActionTitle", (string)Application.Current.Resources["PrimaryActionTitle"]);
                    navParams.Add("PrimaryActionParameter", (string)Application.Current.Resources["PrimaryActionParameter"]);
                }

                if ((bool)Application.Current.Resources["HasSecondaryAction"])
                {
                    navParams.Add("HasSecondaryAction", true);
                    navParams.Add("SecondaryActionTitle", (string)Application.Current.Resources["SecondaryActionTitle"]);
                    navParams.Add("SecondaryActionParameter", (string)Application.Current.Resources["SecondaryActionParameter"]);
                }

                await _navigationService.NavigateAsync("GenericInfoPage", navParams);
            }
        }

        /// <summary>
        /// The event carries the repository's current user id. Within this class it is only called
        /// with false, from OnError.
        /// </summary>
        public void PushEvent(bool isSuccessful)
        {
            var analyticsEvent = new AnalyticsEvent();
            analyticsEvent.Key = "login";
            analyticsEvent.Value = isSuccessful ? "successful_login" : "unsuccessful_login";
            analyticsEvent.UserInfoKey = "user_authentication_id";
            analyticsEvent.UserInfoValue = _contentRepository.GetCurrentUserId();
            _analytics.PushLoginEvent(analyticsEvent);
        }
    }
}
