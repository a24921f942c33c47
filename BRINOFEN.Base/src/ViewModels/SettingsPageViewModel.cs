/*
 * Backs the settings screen: text-size preset, manual content update through ContentManager,
 * login, logout, subscription restore and full app reset, plus the app version. The constructor
 * reads the saved TextSize from Application.Current.Properties and feature flags from resources.
 * It also marks the user as logged out when the repository has no authorized current user, and
 * records an opened-page event. Login state changes only through the repository: restore saves an
 * authorized AppUser, and logout clears the flags on the current one.
 */
using FFImageLoading.Forms;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Analytic;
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
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    public class SettingsPageViewModel : BaseViewModel
    {
        private string _appVersion;
        private bool _isSmallSelected;
        private bool _isMediumSelected;
        private bool _isLargeSelected;
        private bool _canManageDownloads;
        private bool _isExtraLargeSelected;
        private bool _appContentIsUpdated;
        private string _contentUpdateMessage;
        private bool _isLoading;
        private bool _supportInAppPurchases;
        private int _dbVersion;
        private int _articlesCount;
        private string _errorMessage;
        /// <summary>
        /// Starts true and is lowered only in the constructor, so a login or logout done while this
        /// page is open does not change it.
        /// </summary>
        private bool _isUserLoggedIn = true;

        public const string PAGE_NAME = "SettingsPage";

        private readonly IEventAggregator _eventAggregator;
        private readonly Repository _contentRepository;
        private readonly IAnalytics _analytics;
        private readonly IAppVersionProvider appVersionProvider;
        /// <summary>
        /// Used only for the connectivity check in DoCheckForUpdate.
        /// </summary>
        private readonly INetworkService networkService;
        private readonly InAppPurchaseService _inAppPurchaseService;
        private readonly IErrorLog _errorLog;
        private readonly IPageDialogService _dialogService;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        public bool IsUserLoggedIn
        {
            get => _isUserLoggedIn;
            set => SetProperty(ref _isUserLoggedIn, value);
        }
        public bool SupportInAppPurchases
        {
            get => _supportInAppPurchases;
            set => SetProperty(ref _supportInAppPurchases, value);
        }

        public int DBVersion
        {
            get => _dbVersion;
            set => SetProperty(ref _dbVersion, value);
        }

        public int ArticlesCount
        {
            get => _articlesCount;
            set => SetProperty(ref _articlesCount, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public string AppVersion
        {
            get => _appVersion;
            set => SetProperty(ref _appVersion, value);
        }

        public DelegateCommand CheckForUpdate { get; set; }
        public DelegateCommand ClosePage { get; set; }
        public DelegateCommand ManageDownloadsClicked { get; set; }
        public DelegateCommand Logout { get; set; }
        public DelegateCommand Login { get; set; }
        public DelegateCommand RestoreSubscription { get; set; }
        public DelegateCommand ResetApp { get; set; }
        public DelegateCommand<string> ChangeTextSize { get; set; }
        public bool IsSmallSelected
        {
            get => _isSmallSelected;
            set => SetProperty(ref _isSmallSelected, value);
        }

        public bool IsMediumSelected
        {
            get => _isMediumSelected;
            set => SetProperty(ref _isMediumSelected, value);
        }

        public bool IsLargeSelected
        {
            get => _isLargeSelected;
            set => SetProperty(ref _isLargeSelected, value);
        }
        public bool CanManageDownloads
        {
            get => _canManageDownloads;
            set => SetProperty(ref _canManageDownloads, value);
        }

        public bool IsExtraLargeSelected
        {
            get => _isExtraLargeSelected;
            set => SetProperty(ref _isExtraLargeSelected, value);
        }

        public bool AppContentIsUpdated
        {
            get => _appContentIsUpdated;
            set => SetProperty(ref _appContentIsUpdated, value);
        }

        public string ContentUpdateMessage
        {
            get => _contentUpdateMessage;
            set => SetProperty(ref _contentUpdateMessage, value);
        }

        public SettingsPageViewModel(INavigationService navigationService,
                                     IEventAggregator eventAggregator,
                                     Repository contentRepository,
                                     IAnalytics analytics,
                                     IAppVersionProvider appVersionProvider,
                                     INetworkService networkService,
                                     InAppPurchaseService inAppPurchaseService,
                                     IErrorLog errorLog,
                                     IPageDialogService dialogService) : base(navigationService)
        {
            _eventAggregator = eventAggregator;
            _inAppPurchaseService = inAppPurchaseService;
            _errorLog = errorLog;
            _contentRepository = contentRepository;
            _analytics = analytics;
            this.appVersionProvider = appVersionProvider;
            this.networkService = networkService;
            _dialogService = dialogService;

            ChangeTextSize = new DelegateCommand<string>(DoChangeTextSize);
            CheckForUpdate = new DelegateCommand(DoCheckForUpdate);
            ManageDownloadsClicked = new DelegateCommand(OpenManageDownloads);
            ClosePage = new DelegateCommand(DoClosePage);
            Logout = new DelegateCommand(DoLogout);
            Login = new DelegateCommand(DoLogin);
            RestoreSubscription = new DelegateCommand(DoRestoreSubscription);
            ResetApp = new DelegateCommand(DoResetApp);

            // The TextSize key has to be present in Application.Current.Properties before this
            // page is built; a null value leaves all four size flags false.
            SetSelectedTextSizeUI((string)Application.Current.Properties["TextSize"]);
            CanManageDownloads = (bool)Application.Current.Resources["CanManageDownloads"];
            SupportInAppPurchases = (bool)Application.Current.Resources["SupportInAppPurchases"];
            var currentUser = _contentRepository.GetCurrentUser();
            // A missing user and a stored user with IsAuthorized false both count as logged out.
            if (currentUser == null || !currentUser.IsAuthorized)
            {
                IsUserLoggedIn = false;
            }
            Title = "Settings";
            // Runs in the constructor, so every creation of this view model records one
            // opened-page event.
            PushEvent();
            GetAppInfo();
            
        }

        private async void OpenManageDownloads()
        {
            await _navigationService.NavigateAsync("ManageLocalDownloads");
        }

        private void GetAppInfo()
        {
            AppVersion = appVersionProvider.AppVersion;
        }

        /// <summary>
        /// Exact, case-sensitive matches against four preset names, so at most one flag is true:
        /// "font-large" sets only IsLargeSelected, and an unknown name clears all four.
        /// </summary>
        private void SetSelectedTextSizeUI(string size)
        {
            IsSmallSelected = string.Equals(size, "font-regular");
            IsMediumSelected = string.Equals(size, "font-medium");
            IsLargeSelected = string.Equals(size, "font-large");
            IsExtraLargeSelected = string.Equals(size, "font-extra-large");
        }

        /// <summary>
        /// Updates the selection flags, the in-memory TextSize property and the repository preset
        /// before publishing ReloadCarouselContentEvent with false, so the new size is already
        /// stored when subscribers react.
        /// </summary>
        private void DoChangeTextSize(string size)
        {
            SetSelectedTextSizeUI(size);

            Application.Current.Properties["TextSize"] = size;
            _contentRepository.SetTextSizePreset(size);
            _eventAggregator.GetEvent<ReloadCarouselContentEvent>().Publish(false);
        }

        /// <summary>
        /// Offline, only the message is set and no update starts. Otherwise IsLoading stays true
        /// while ContentManager.UpdateContent runs with the ShouldCheckForNewContentOnUpdate
        /// resource passed through. Its boolean result picks the message: false gives "We couldn't
        /// update the content."
        /// </summary>
        private async void DoCheckForUpdate()
        {
            if (!networkService.IsConnected())
            {
                ContentUpdateMessage = "Please connect to the internet";
                return;
            }
            IsLoading = true;
            var manager = new ContentManager(_contentRepository, _eventAggregator, _analytics, _errorLog);
            bool shouldCheckForNewContent = (bool)Application.Current.Resources["ShouldCheckForNewContentOnUpdate"];
            var contentIsUpdated = await manager.UpdateContent(shouldCheckForNewContent);

            IsLoading = false;

            AppContentIsUpdated = contentIsUpdated;
            ContentUpdateMessage = AppContentIsUpdated ?
                "All content is up to date" :
                "We couldn't update the content.";

            AppContentIsUpdated = contentIsUpdated;
        }

        /// <summary>
        /// Marks the stored current user as neither authorized nor current and saves it, then pops
        /// the page; with no current user it only pops.
        /// </summary>
        private async void DoLogout()
        {
            var user = _contentRepository.GetCurrentUser();
            if (user != null)
            {
                try
                {
                    user.IsAuthorized = false;
                    user.IsCurrentUser = false;
                    _contentRepository.SaveUserInfo(user);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// The IsLoginPageOpen flag in Application.Current.Properties guards against stacking a
        /// second LoginPage. ContainsKey comes first, so a missing key counts as closed. The flag
        /// is set before the awaited navigation, so a second tap during it returns early. This
        /// class sets the flag but never clears it.
        /// </summary>
        private async void DoLogin()
        {
            if (Application.Current.Properties.ContainsKey("IsLoginPageOpen") &&
                (bool)Application.Current.Properties["IsLoginPageOpen"])
            {
                return;
            }

            Application.Current.Properties["IsLoginPageOpen"] = true;

            await _navigationService.NavigateAsync("LoginPage");
        }

        /// <summary>
        /// Only an active purchase leads anywhere; otherwise the command does nothing and shows
        /// nothing.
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
        /// ConfirmEvent returns false when the dialog fails, so an error counts as Cancel. On
        /// confirmation the settings page is popped and awaited first, then the database is reset,
        /// then InitialDataLoadingPage is opened.
        /// </summary>
        private async void DoResetApp()
        {
            bool result = await ConfirmEvent("Warning!", (string)Application.Current.Resources["ResetAppWarningMessage"], "Reset app", "Cancel");
            if (result)
            {
                await _navigationService.GoBackAsync();

                _contentRepository.ResetAppDatabase();

                await _navigationService.NavigateAsync("InitialDataLoadingPage");
            }
        }

        /// <summary>
        /// Same fixed user id and values as the restore on the login page, so both screens store an
        /// AppUser with the same id for a restored subscription.
        /// </summary>
        private void RestoreUserPurchaseAndLogin()
        {
            var response = new Models.Auth.AuthResponse
            {
                UserId = "inapp-purchase-user-id",
                LoginType = "InAppPurchse",
                Name = "InApp Purchase Name",
                Status = 1
            };

            PushTypeEvent(response.LoginType);
            OnSuccess(response);
        }

        private async void OnSuccess(Models.Auth.AuthResponse result)
        {
            SaveNewUserData(result);
        }

        /// <summary>
        /// Narrower than the login page's version: it has no Status check, stores no UserToken, and
        /// pushes neither a success event nor user properties. From this class UserId is never
        /// empty, so only the save branch runs.
        /// </summary>
        private async void SaveNewUserData(Models.Auth.AuthResponse result)
        {
            if (string.IsNullOrEmpty(result.UserId))
            {
                var parameters = new NavigationParameters
                {
                    { "key_message", "We could not verify the credentials you have input. Please, try again." },
                    { "key_title", "Invalid Credentials" }
                };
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

                await _navigationService.NavigateAsync("GenericInfoPage", parameters);
            }
            else
            {
                // IsAuthorized comes from Status, which is 1 for every response built in this
                // class, so the saved user is authorized.
                var user = new AppUser
                {
                    Id = result.UserId,
                    IsAuthorized = result.Status == 1,
                    IsCurrentUser = true,
                    LastAuth = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                    LoginType = result.LoginType
                };

                _contentRepository.SaveUserInfo(user);

                PushTypeEvent(result.LoginType);

                await _navigationService.GoBackAsync();
            }
        }
        /// <summary>
        /// Called before the save in RestoreUserPurchaseAndLogin and again after it in
        /// SaveNewUserData, so one restore pushes two login-type events, each tagged with whatever
        /// user id the repository reports at that moment.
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

        private async void DoClosePage()
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Sent through PushNavigationEvent rather than PushLoginEvent, with the current user id
        /// attached.
        /// </summary>
        private void PushEvent()
        {
            var analyticEvent = new AnalyticsEvent
            {
                Key = "opened_page",
                Value = "opened_page_settings",
                UserInfoKey = "user_authentication_id",
                UserInfoValue = _contentRepository.GetCurrentUserId()
            };
            _analytics.PushNavigationEvent(analyticEvent);
        }
        /// <summary>
        /// Returns true when the yesWord button is chosen. Any exception from the dialog is posted
        /// to the error log with its message and stack trace and turned into false, so callers
        /// treat a failed dialog as a refusal.
        /// </summary>
        private async Task<bool> ConfirmEvent(string header, string title, string yesWord, string noWord)
        {
            try
            {
                return await _dialogService.DisplayAlertAsync(header, title, yesWord, noWord);
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return false;
            }
        }
    }
}
