/*
 * Backs a login screen with two routes to an authorized user. The first route checks credentials
 * with an AuthService built for each attempt. The second uses a store subscription that
 * InAppPurchaseService reports, buys or restores. Every success path ends in OnSuccess, which
 * passes an AuthResponse to SaveNewUserData; that method either opens GenericInfoPage with an
 * error or stores an AppUser through the repository and navigates back. Analytics login events are
 * pushed along each path, and colors, links and message text are read by key from
 * Application.Current.Resources, so those keys are expected to exist with the cast types.
 */
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Models.Interfaces;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    public class LoginWithInAppPurchasePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Passed on to the AuthService built in DoLogin, used to save the logged-in user, and read
        /// for the current user id attached to every analytics event.
        /// </summary>
        public readonly Repository _contentRepository;
        public readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Queried by CheckPurchase, DoPurchaseSubscription and DoRestoreSubscription for whether a
        /// subscription is active.
        /// </summary>
        private readonly InAppPurchaseService _inAppPurchaseService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;
        private readonly IAnalytics _analytics;
        string _credentialOne;
        string _credentialTwo;
        Color _loginColor;
        private string _currentPublicationMemberTypeName;
        private bool _secondFieldIsPassword = true;
        /// <summary>
        /// Default captions: DoLogin swaps the login caption during an attempt and restores it
        /// afterwards, and CheckPurchase may replace the purchase caption.
        /// </summary>
        private string _loginButtonText = "LOGIN";
        private string _purchaseButtonText = "PURCHASE SUBSCRIPTION";
        private bool _loginIsEnabled = true;

        public LoginWithInAppPurchasePageViewModel(INavigationService navigationService,
            Repository contentRepository,
            IEventAggregator eventAggregator,
            InAppPurchaseService inAppPurchaseService,
            IPageDialogService dialogService,
            IAnalytics analytics,
            IErrorLog errorLog
            ) : base(navigationService)
        {
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _inAppPurchaseService = inAppPurchaseService;
            _dialogService = dialogService;
            _analytics = analytics;
            _errorLog = errorLog;

            _currentPublicationMemberTypeName = (string)Application.Current.Resources["currentPublicationMemberTypeName"];
            
            // Starts at baseAppColor; DoLogin switches it to baseAppColorPale while an attempt
            // runs and back to baseAppColor when it ends.
            LoginColor = (Color)Application.Current.Resources["baseAppColor"];

            Login = new DelegateCommand(DoLogin);
            PurchaseSubscription = new DelegateCommand(DoPurchaseSubscription);
            RestoreSubscription = new DelegateCommand(DoRestoreSubscription);
            OnSupportClicked = new DelegateCommand<string>(DoSupportClicked);
            ClosePage = new DelegateCommand(DoClosePage);
            // Plain auto-properties with no change notification, so bindings only ever see the
            // values set here.
            IsMobile = true;
            IsTablet = false;

            ContactUsUrl = (string)Application.Current.Resources["contactSupportLink"];
            TermsUrl = (string)Application.Current.Resources["termsLink"];
            PrivacyPolicyUrl = (string)Application.Current.Resources["privayPolicytLink"];

            // CheckPurchase is async void and not awaited, so construction finishes first and the
            // purchase caption changes whenever the store query completes.
            CheckPurchase();
        }

        public DelegateCommand Login { get; set; }
        public DelegateCommand PurchaseSubscription { get; set; }
        public DelegateCommand RestoreSubscription { get; set; }
        public DelegateCommand<string> OnSupportClicked { get; set; }
        public DelegateCommand ClosePage { get; set; }
        public bool IsMobile { get; set; }
        public bool IsTablet { get; set; }
        public string ContactUsUrl { get; set; }
        public string TermsUrl { get; set; }
        public string PrivacyPolicyUrl { get; set; }

        public bool SecondFieldIsPassword
        {
            get => _secondFieldIsPassword;
            set => SetProperty(ref _secondFieldIsPassword, value);
        }

        /// <summary>
        /// Bound to the two input fields and passed as they are to AuthenticateAndAuthorizeUser; a
        /// null or empty value is not checked here.
        /// </summary>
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

        public string LoginButtonText
        {
            get => _loginButtonText;
            set => SetProperty(ref _loginButtonText, value);
        }

        public string PurchaseButtonText
        {
            get => _purchaseButtonText;
            set => SetProperty(ref _purchaseButtonText, value);
        }

        public Color LoginColor
        {
            get => _loginColor;
            set => SetProperty(ref _loginColor, value);
        }

        public bool LoginIsEnabled
        {
            get => _loginIsEnabled;
            set => SetProperty(ref _loginIsEnabled, value);
        }
        /// <summary>
        /// GoBackAsync is started without being awaited, so the event resetting the carousel to
        /// index 0 is published while back navigation may still be running.
        /// </summary>
        private void DoClosePage()
        {
            _navigationService.GoBackAsync();

            _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);
        }

        /// <summary>
        /// Only ever switches the caption to the restore text, and only when the service reports an
        /// active purchase; an inactive result leaves the default caption.
        /// </summary>
        private async void CheckPurchase()
        {
            var validSubscription = await _inAppPurchaseService.WasItemPurchasedAndStillActive();
            if (validSubscription)
            {
                PurchaseButtonText = "RESTORE SUBSCRIPTION";
            }
        }

        /// <summary>
        /// One login attempt. A null result from AuthenticateAndAuthorizeUser is treated as an
        /// unreachable server and goes to OnError. Any other result still goes through
        /// SaveNewUserData, which rejects an empty UserId or a Status other than 1.
        /// </summary>
        private async void DoLogin()
        {
            LoginButtonText = "LOGGING IN...";
            LoginColor = (Color)Application.Current.Resources["baseAppColorPale"];

            var authService = new AuthService(
                 _contentRepository,
                 _eventAggregator,
                 _navigationService,
                 _dialogService,
                 _errorLog);

            var result = await authService.AuthenticateAndAuthorizeUser(CredentialOne, CredentialTwo);

            if (result != null)
            {
                OnSuccess(result);
            }
            else
            {
                OnError(string.Empty);
            }

            // OnSuccess and SaveNewUserData are async void, so these lines run as soon as
            // SaveNewUserData reaches its first await, before the resulting navigation has
            // finished.
            LoginIsEnabled = true;
            LoginButtonText = "LOGIN";
            LoginColor = (Color)Application.Current.Resources["baseAppColor"];
        }

        /// <summary>
        /// Offline, only an alert is shown. Online, the ShouldOpenSupportLink resource picks
        /// between opening the url in ExternalWebContentPage and composing a support email whose
        /// body is the device footer from BuildSupportEmailFooter.
        /// </summary>
        private async void DoSupportClicked(string url)
        {
            if (!NetworkService.CheckNetworkStatus())
            {
                await _dialogService.DisplayAlertAsync("Alert", (string)Application.Current.Resources["noConnectionMessage"], "OK");
                return;
            }

            if ((bool)Application.Current.Resources["ShouldOpenSupportLink"])
            {
                var navigationParameter = new NavigationParameters("url=" + url);
                await _navigationService.NavigateAsync("ExternalWebContentPage", navigationParameter);
            }
            else
            {
                var footer = BuildSupportEmailFooter();

                // iOS goes through the platform IEmailService, with subject and recipient taken
                // from resources; other platforms open a URI instead.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var emailService = DependencyService.Get<IEmailService>();
                    emailService.SendEmail(footer, (string)Application.Current.Resources["supportEmailSubject"], new string[] { (string)Application.Current.Resources["supportEmail"] });
                }
                else
                {
                    // The URI is the supportEmail resource followed by ?body= and the HTML footer,
                    // so that resource has to be something new Uri accepts as an absolute URI,
                    // such as a mail address with its scheme.
                    Device.OpenUri(new Uri(string.Format((string)Application.Current.Resources["supportEmail"] + "?body=" + footer)));
                }
            }
        }

        /// <summary>
        /// When the store already reports an active purchase, no new purchase is made and the
        /// restore path runs instead. A successful purchase logs in with a fresh GUID-based user
        /// id. A failed one calls OnError and then PushEvent(false), so it records two
        /// unsuccessful_login events and opens the connection message page.
        /// </summary>
        private async void DoPurchaseSubscription()
        {
            var validSubscription = await _inAppPurchaseService.WasItemPurchasedAndStillActive();

            if (!validSubscription)
            {
                var successfulPurchase = await _inAppPurchaseService.MakePurchase();
                if (successfulPurchase)
                {
                    // Status 1 and a non-empty UserId make SaveNewUserData take its save branch;
                    // the id is the fixed prefix followed by a new GUID, so each purchase produces
                    // a distinct user id.
                    var response = new AuthResponse
                    {
                        UserId = "inapp-purchase-user-" + Guid.NewGuid().ToString(),
                        LoginType = "InAppPurchse",
                        Name = "InApp Purchase Name",
                        Status = 1
                    };

                    // PushTypeEvent runs here and again inside SaveNewUserData, once before and
                    // once after the user is saved.
                    PushTypeEvent(response.LoginType);
                    OnSuccess(response);
                }
                else
                {
                    OnError("");
                    PushEvent(false);
                }
            }
            else
            {
                RestoreUserPurchaseAndLogin();
            }
        }

        /// <summary>
        /// With no active purchase nothing happens and no message is shown.
        /// </summary>
        private async void DoRestoreSubscription()
        {
            var validSubscription = await _inAppPurchaseService.WasItemPurchasedAndStillActive();
            if (validSubscription)
            {
                RestoreUserPurchaseAndLogin();
            }
        }

        /// <summary>
        /// Unlike a new purchase, every restore uses the same fixed user id, so all restored logins
        /// share one id.
        /// </summary>
        private void RestoreUserPurchaseAndLogin()
        {
            var response = new AuthResponse
            {
                UserId = "inapp-purchase-user-id",
                LoginType = "InAppPurchse",
                Name = "InApp Purchase Name",
                Status = 1
            };

            PushTypeEvent(response.LoginType);
            OnSuccess(response);
        }

        /// <summary>
        /// Has no await of its own; SaveNewUserData runs synchronously up to its first await before
        /// this returns.
        /// </summary>
        private async void OnSuccess(AuthResponse result)
        {
            SaveNewUserData(result);
        }

        /// <summary>
        /// Records an unsuccessful login and shows GenericInfoPage with a fixed connection message
        /// and an empty title; the navigation is not awaited.
        /// </summary>
        private void OnError(string error)
        {
            PushEvent(false);

            var parameters = new NavigationParameters
            {
                { "key_message", "We could not reach the server to check your account. Please check your connection or try again later." },
                { "key_title", "" }
            };

            _navigationService.NavigateAsync("GenericInfoPage", parameters);
        }

        /// <summary>
        /// Decides the outcome of any login. A null or empty UserId shows an invalid-credentials
        /// page, and a Status other than 1 shows an invalid-subscription page. Otherwise an AppUser
        /// is stored and the page is popped. Both failure branches record an unsuccessful login
        /// before navigating.
        /// </summary>
        private async void SaveNewUserData(AuthResponse result)
        {
            if (string.IsNullOrEmpty(result.UserId))
            {
                var parameters = new NavigationParameters
                {
                    { "key_message", "We could not verify the credentials you have input. Please, try again." },
                    { "key_title", "Invalid Credentials" }
                };
                // Each enabled resource flag adds three keys for an extra button on
                // GenericInfoPage; with both flags false the page gets only the message and the
                // title.
                if ((bool)Application.Current.Resources["HasPrimaryAction"])
                {
                    parameters.Add("HasPrimaryAction", true);
                    parameters.Add("PrimaryActionTitle", (string)Application.Current.Resources["PrimaryActionTitle"]);
                    parameters.Add("PrimaryActionParameter", (string)Application.Current.Resources["PrimaryActionParameter"]);
                }

                if ((bool)Application.Current.Resources["HasSecondaryAction"])
                {
                    parameters.Add("HasSecondaryAction", true);
                    parameters.Add("SecondaryActionTitle", (string)Application.Current.Resources["SecondaryActionTitle"]);
                    parameters.Add("SecondaryActionParameter", (string)Application.Current.Resources["SecondaryActionParameter"]);
                }

                PushEvent(false);
                await _navigationService.NavigateAsync("GenericInfoPage", parameters);
            }
            else if (result.Status != 1)
            {
                var parameters = new NavigationParameters
                {
                    { "key_message", "We can't find an active subscription for these login details. Please contact: " },
                    { "key_title", "Invalid subscription" }
                };

                // The primary action is always present in this branch, and its parameter is the
                // contactSupportLink resource.
                parameters.Add("HasPrimaryAction", true);
                parameters.Add("PrimaryActionTitle", "support@publisher.example");
                parameters.Add("PrimaryActionParameter", (string)Application.Current.Resources["contactSupportLink"]);

                PushEvent(false);
                await _navigationService.NavigateAsync("GenericInfoPage", parameters);
            }
            else
            {
                // IsAuthorized is always true here because this branch requires Status 1; LastAuth
                // is UTC time in a sortable text form with seven fractional-second digits.
                var user = new AppUser
                {
                    Id = result.UserId,
                    UserToken = result.UserToken,
                    IsAuthorized = result.Status == 1,
                    IsCurrentUser = true,
                    LastAuth = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                    LoginType = result.LoginType
                };

                // Saved before the analytics calls below, which read the current user id from the
                // repository.
                _contentRepository.SaveUserInfo(user);

                // Success order: user properties, then the successful_login event, then the
                // login-type event, then back navigation.
                PushUserProperty(user.Id, user.LoginType);
                PushEvent(true);

                PushTypeEvent(result.LoginType);
                await _navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Builds the HTML tail of a support email: a separator, a request to keep the details,
        /// then app name, app version and device name. string.Format fills these into placeholders
        /// 0, 1 and 2. The device name and version come from platform services resolved through
        /// DependencyService.
        /// </summary>
        private string BuildSupportEmailFooter()
        {
            var baseString = "<br />----------------------<br />(Please leave the following information in order to help us assist you)" +
                                "<br />Application: {0} Update ver: {1}<br />";

            var deviceInfo = DependencyService.Get<IDeviceInfoService>();
            var appInfo = DependencyService.Get<IAppVersionProvider>();

            string deviceName = deviceInfo.GetDeviceName();
            baseString += "Device: {2}";
            return string.Format(baseString, (string)Application.Current.Resources["appName"], appInfo.AppVersion, deviceName);
        }

        /// <summary>
        /// A login event whose value is successful_login or unsuccessful_login, tagged with the
        /// repository's current user id at call time.
        /// </summary>
        private void PushEvent(bool isSuccessful)
        {
            var analyticEvent = new AnalyticsEvent
            {
                Key = "login",
                Value = isSuccessful ? "successful_login" : "unsuccessful_login",
                UserInfoKey = "user_authentication_id",
                UserInfoValue = _contentRepository.GetCurrentUserId()
            };
            _analytics.PushLoginEvent(analyticEvent);
        }

        /// <summary>
        /// One instance is passed twice, with Key and Value overwritten between the calls: first
        /// the user id property, then the user type.
        /// </summary>
        private void PushUserProperty(string userId, string userType)
        {
            var analyticEvent = new AnalyticsEvent()
            {
                Key = "user_authentication_id",
                Value = userId
            };

            _analytics.SetUserProperty(analyticEvent);

            analyticEvent.Key = "user_type";
            analyticEvent.Value = userType;

            _analytics.SetUserProperty(analyticEvent);
        }

        /// <summary>
        /// Shares the login key with PushEvent but carries the login type as its value, so type
        /// events and success events appear under the same key.
        /// </summary>
        private void PushTypeEvent(string loginType)
        {
            var analyticEvent = new AnalyticsEvent
            {
                Key = "login",
                Value = loginType,
                UserInfoKey = "user_authentication_id",
                UserInfoValue = _contentRepository.GetCurrentUserId()
            };
            _analytics.PushLoginEvent(analyticEvent);
        }

    }
}
