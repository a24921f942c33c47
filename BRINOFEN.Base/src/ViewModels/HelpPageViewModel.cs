/*
 * Backs a help page whose content, title and actions depend on how it was opened. Initialize reads
 * a helpPageType parameter, picks a settings key and title, and InitHelpItems deserializes that
 * setting's JSON into HelpItems. The commands navigate to other pages: rating, a media player, the
 * podcast list, onboarding, or back. Support either opens a web page or composes an email with a
 * device footer and a log attachment, depending on application resources. Purchasing goes through
 * InAppPurchaseService, and a page-opened analytics event is pushed once from the constructor.
 */
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using BRINOFEN.Base.Services.Interfaces;
using Prism.Mvvm;
using Xamarin.Forms;
using System.Linq;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using BRINOFEN.Base.Models.Interfaces;

namespace BRINOFEN.Base.ViewModels
{
    public class HelpPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Page name string that other code can use when navigating here.
        /// </summary>
        public const string PAGE_NAME = "HelpPage";

        private Prism.Services.IPageDialogService _dialogService;

        private List<HelpItem> _helpItems;
        private Repository _contentRepository;
        public DelegateCommand ClosePage { get; set; }
        public DelegateCommand OnPurchaseClicked { get; set; }
        public DelegateCommand OnSupportClicked { get; set; }
        public DelegateCommand OnRateApp { get; set; }
        public DelegateCommand OnOpenPlayer { get; set; }
        public DelegateCommand OpenMediaPlayerHome { get; set; }
        public DelegateCommand OnShowOnboardingClicked { get; set; }

        private readonly InAppPurchaseService _inAppPurchaseService;
        private readonly BRINOFEN.Base.Services.Interfaces.IAnalytics analytics;
        private readonly INavigationService Nav;
        private readonly IErrorLog _errorLog;

        /// <summary>
        /// Settings key whose JSON holds the help items; it is chosen in Initialize before
        /// InitHelpItems reads it.
        /// </summary>
        private string HELP_DB_KEY = "";
        public List<HelpItem> HelpItems
        {
            get { return _helpItems; }
            set
            {
                SetProperty(ref _helpItems, value);
            }
        }

        /// <summary>
        /// Read once at construction from the SupportInAppPurchases application resource; it does
        /// not raise change notification.
        /// </summary>
        public bool HasInAppPurchases { get; set; }

        /// <summary>
        /// Requires the application resources to define SupportInAppPurchases as a bool, because
        /// the cast on it runs during construction.
        /// </summary>
        public HelpPageViewModel(INavigationService navigationService,
            Prism.Services.IPageDialogService dialogService,
            Repository contentRepository,
            BRINOFEN.Base.Services.Interfaces.IAnalytics analytics,
            InAppPurchaseService inAppPurchaseService,
            IErrorLog errorLog) : base(navigationService)
        {
            Nav = navigationService;
            this._dialogService = dialogService;
            this._contentRepository = contentRepository;
            this.analytics = analytics;
            this._inAppPurchaseService = inAppPurchaseService;

            _dialogService = dialogService;
            _errorLog = errorLog;

            OnPurchaseClicked = new DelegateCommand(DoPurchaseClicked);
            OnSupportClicked = new DelegateCommand(DoSupportClicked);

            OnShowOnboardingClicked = new DelegateCommand(DoShowOnboarding);
            OnRateApp = new DelegateCommand(DoRateApp);
            OnOpenPlayer = new DelegateCommand(DoOpenPlayer);
            OpenMediaPlayerHome = new DelegateCommand(DoOpenMediaPlayerHome);

            ClosePage = new DelegateCommand(DoClosePage);

            HasInAppPurchases = (bool)Application.Current.Resources["SupportInAppPurchases"];
            // The analytics event fires on every construction of this view model, before
            // Initialize has run.
            PushEvent();
        }

        private async void DoOpenMediaPlayerHome()
        {
            await _navigationService.NavigateAsync("BaseMediaPlayerHomePage");
        }
        private async void DoRateApp()
        {
            await _navigationService.NavigateAsync("RateAppPopupPage");
        }
        /// <summary>
        /// Passes a fixed stream URL to the player page under the videoLink key. The application
        /// property is only reset after the navigation call has been awaited.
        /// </summary>
        private async void DoOpenPlayer()
        {
            string streamUrl = "https://api.soundcloud.com/tracks/606942543/stream?client_id=YOUR_SOUNDCLOUD_CLIENT_ID";

            NavigationParameters np = new NavigationParameters("videoLink=" + streamUrl);
            await _navigationService.NavigateAsync("VideoPlayerPage",np);
            Application.Current.Properties["IsSearchResultDisplayPageOpen"] = false;
        }
        /// <summary>
        /// Only helpPage and cpdInfoPage set a key and title; for any other helpPageType value,
        /// both stay as they were, but InitHelpItems still runs. Without the parameter, nothing is
        /// loaded.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters != null && parameters.ContainsKey("helpPageType"))
            {

                if ((string)parameters["helpPageType"] == "helpPage")
                {
                    HELP_DB_KEY = "HelpPageJson";
                    Title = "App help";
                }
                else if ((string)parameters["helpPageType"] == "cpdInfoPage")
                {
                    HELP_DB_KEY = "CPDInfoJson";
                    Title = "CPD toolkit guide";
                }
                
                InitHelpItems();
            }
        }

        /// <summary>
        /// When no setting exists for the key, HelpItems is left unchanged instead of being
        /// cleared.
        /// </summary>
        private void InitHelpItems()
        {
         
            var settings = _contentRepository.GetSettingsForKey(HELP_DB_KEY);
            if(settings == null)
            {
                return;
            }
            HelpItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HelpItem>>(settings.Value);

        }
        
        /// <summary>
        /// Starts a purchase through the service only if it reports no purchase that is still
        /// active, so an active subscriber sees nothing happen.
        /// </summary>
        public async void DoPurchaseClicked()
        {
            if(!(await _inAppPurchaseService.WasItemPurchasedAndStillActive()))
            {
                await _inAppPurchaseService.MakePurchase();
            }
        }
        
        /// <summary>
        /// Covers connect, product lookup, user confirmation and purchase in that order, and every
        /// branch returns false except a non-null purchase result. On a platform without billing
        /// support, it returns false without any dialog.
        /// </summary>
        async Task<bool> MakePurchase()
        {
            if (CrossInAppBilling.IsSupported)
            {
                var billing = CrossInAppBilling.Current;
                
                try
                {
                    var connected = await billing.ConnectAsync();
                    if (!connected)
                    {
                        await _dialogService.DisplayAlertAsync("Oops!", "There is a problem connecting to iTunes.", "Cancel");
                        return false;
                    }

                    // The single product id comes from the InAppPurchaseProductId resource, and
                    // the same value is used for the purchase call below.
                    var productIds = new string[] { (string)Application.Current.Resources["InAppPurchaseProductId"] };

                    string purchaseId = (string)Application.Current.Resources["InAppPurchaseProductId"];
                    string purchasePayload = (string)Application.Current.Resources["InAppPurchasePayload"];

                    // The product is queried as a subscription, and only the first result is used;
                    // an empty result shows the failure alert.
                    var productDetails = await billing.GetProductInfoAsync(Plugin.InAppBilling.ItemType.Subscription, productIds);
                    var product = productDetails.FirstOrDefault();

                    if(product == null)
                    {
                        await _dialogService.DisplayAlertAsync("Failed", "There was a problem getting information about subscription.", "OK");
                        return false;
                    }

                    // DisplayAlertAsync returns true only when the user taps Buy, so Cancel or
                    // dismissing the alert ends the flow here.
                    var shouldMakePurchase = await _dialogService.DisplayAlertAsync("Subsribe to JALBEREX", "Do you really wat to buy " + product.Name + ".\n Price is " + product.LocalizedPrice + ".", "Buy", "Cancel");
                    if (!shouldMakePurchase)
                    {
                        return false;
                    }

                    var purchase = await billing.PurchaseAsync(purchaseId, Plugin.InAppBilling.ItemType.Subscription,null);

                    //Did it purchase?
                    if (purchase == null)
                    {
                        await _dialogService.DisplayAlertAsync("Failed", "There was a problem making the purchase", "OK");
                        return false;
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync("Success", "Successfully purchased subscription.", "OK");
                        return true;
                    }
                }
                catch (InAppBillingPurchaseException purchaseEx)
                {
                    // Only the four listed errors produce a message. Any other purchase error,
                    // such as the user cancelling, returns false with no alert.
                    var message = string.Empty;

                    switch (purchaseEx.PurchaseError)
                    {
                        case PurchaseError.AppStoreUnavailable:
                            message = "Currently the app store seems to be unavailble, please try again later.";
                            break;
                        case PurchaseError.BillingUnavailable:
                            message = "Billing seems to be unavailable, please try again later.";
                            break;
                        case PurchaseError.PaymentInvalid:
                            message = "Payment seems to be invalid, please try again.";
                            break;
                        case PurchaseError.PaymentNotAllowed:
                            message = "Payment does not seem to be enabled/allowed, please try again.";
                            break;
                    }

                    if (string.IsNullOrWhiteSpace(message))
                        return false;

                    await _dialogService.DisplayAlertAsync("Failed", message, "OK");
                    return false;
                }
                catch (Exception e)
                {
                    return false;
                }
                finally
                {
                    // Runs on every path inside the try, including the early returns, so the
                    // billing connection is closed after each attempt.
                    await billing.DisconnectAsync();
                }
            }


            return false;
        }
        /// <summary>
        /// Reopens the onboarding screens by sending the loading page the flag
        /// showOnboardingScreens=True.
        /// </summary>
        private async void DoShowOnboarding()
        {
            NavigationParameters np = new NavigationParameters("showOnboardingScreens=True");
            await _navigationService.NavigateAsync("InitialDataLoadingPage",np);
        }
        /// <summary>
        /// Stops with an alert when there is no network. Otherwise the ShouldOpenSupportLink
        /// resource decides between the in-app web page and an email draft.
        /// </summary>
        private async void DoSupportClicked()
        {
            if(!NetworkService.CheckNetworkStatus())
            {
                await _dialogService.DisplayAlertAsync("Alert", (string)Application.Current.Resources["noConnectionMessage"], "OK");
                return;
            }
            if((bool)Application.Current.Resources["ShouldOpenSupportLink"])
            {
                NavigationParameters np = new NavigationParameters("url=" + (string)Application.Current.Resources["contactSupportLink"]);
                await _navigationService.NavigateAsync("ExternalWebContentPage", np);
            }
            else
            {
                try
                {
                    var emailFooter = BuildSupportEmailFooter();

                    // The email goes to both the support and the technical support addresses, both
                    // taken from application resources.
                    var to = new List<string>() { (string)Application.Current.Resources["supportEmail"], (string)Application.Current.Resources["techSupportEmail"] };
                    var message = new EmailMessage
                    {
                        Subject = (string)Application.Current.Resources["supportEmailSubject"],
                        Body = emailFooter,
                        To = to,
                    };

                    // The log file is built first. It is attached only if LogStore/LogFile.zip
                    // then exists, and the attachment uses the path that BuildLogFile returned.
                    string logFilePath = await _errorLog.BuildLogFile(_contentRepository);
                    bool logFileExists = await FileManager.FileExists("LogStore", "LogFile.zip");
                    if (logFileExists)
                    {
                        message.Attachments.Add(new EmailAttachment(logFilePath));
                    }
                    await Email.ComposeAsync(message);
                }
                catch (Exception e)
                {
                    await this._errorLog.PostErrorMessage(_contentRepository, e.Message, e.StackTrace);
                    await _dialogService.DisplayAlertAsync("Email problem", "Sorry, there was a problem sending an email, please try again later.", "OK");
                }
            }
        }
        /// <summary>
        /// The leading blank lines leave room for the user to type above the separator. For
        /// example, appName "App", version "2.0" and device "Phone" give the lines "Application:
        /// App Update ver: 2.0" and "Device: Phone".
        /// </summary>
        private string BuildSupportEmailFooter()
        {
            string emailFooterTemplate = "\n\n\n\n\n----------------------\n(Please leave the following information in order to help us assist you)\nApplication: {0} Update ver: {1}\nDevice: {2}";

            // Both services are resolved from the Xamarin.Forms DependencyService, so each
            // platform must register an implementation.
            IDeviceInfoService deviceInfoService = DependencyService.Get<IDeviceInfoService>();
            IAppVersionProvider versionProvider = DependencyService.Get<IAppVersionProvider>();
            var deviceName = deviceInfoService.GetDeviceName();

            return String.Format(emailFooterTemplate, (string)Application.Current.Resources["appName"], versionProvider.AppVersion, deviceName);
        }
        private void DoClosePage()
        {
            var navUriPath = _navigationService.GetNavigationUriPath();
            // GoBackAsync is not awaited, so the command returns before the navigation finishes.
            _navigationService.GoBackAsync();

        }

        /// <summary>
        /// Tags the page-open event with the current user id from the repository before handing it
        /// to analytics.
        /// </summary>
        private void PushEvent()
        {
            AnalyticsEvent analyticsEvent = new AnalyticsEvent();
            analyticsEvent.Key = "opened_page";
            analyticsEvent.Value = "opened_page_help";
            analyticsEvent.UserInfoKey = "user_authentication_id";
            analyticsEvent.UserInfoValue = _contentRepository.GetCurrentUserId();
            analytics.PushNavigationEvent(analyticsEvent);
        }
    }

}
