/*
 * Builds a card whose title and subtitle are chosen by ParentNodeId, with a launch button bound to
 * LoadWebContent. Pressing it runs DoLoadWebContent, which skips re-entry via IsBusy and checks
 * login through HandleUserAuthorizationAsync (which navigates to LoginPage on failure). It then
 * reads a URL from repository settings, using a resource key chosen by the same ParentNodeId. It
 * then opens the system browser, navigates to ExternalWebContentPage, or shows an alert. On
 * Android, before navigating, it fetches the URL once into a fresh cookie container stored in
 * MXGlobalInfo.
 */
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.Device;

namespace BRINOFEN.Base.Models
{
    class WebContentWidget : WidgetBase
    {
        /// <summary>
        /// Services handed in by the constructor. The repository, event aggregator, navigation,
        /// dialog and error log services are also passed to a new AuthService on each authorization
        /// check.
        /// </summary>
        IEventAggregator _eventAggregator;
        Repository _contentRepository;
        StringsManager _stringsManager;
        INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;

        public WebContentWidget(IEventAggregator eventAggregator,
            Repository contentRepository, StringsManager stringsManager,
            INavigationService navigationService,
            IPageDialogService dialogService, IErrorLog errorLog)
        {
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _stringsManager = stringsManager;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _errorLog = errorLog;

            // The command is created once, so every view LoadSelf builds binds its button to the
            // same handler and shares the same IsBusy flag.
            LoadWebContent = new DelegateCommand(DoLoadWebContent);
        }

        /// <summary>
        /// Set at the start of a launch and cleared before every return in DoLoadWebContent. While
        /// it is true, further button presses do nothing.
        /// </summary>
        public bool IsBusy { get; set; }

        public DelegateCommand LoadWebContent { get; set; }
        public override View LoadSelf()
        {
            // Size depends on idiom: a phone gets height 400 and padding 5, any other idiom gets
            // height 300 and padding 20.
            var stackOuter = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = Device.Idiom == TargetIdiom.Phone ? 400 : 300,
                BackgroundColor = Color.FromHex("#f2f2f4"),
                Padding = Device.Idiom == TargetIdiom.Phone ? new Thickness(5) : new Thickness(20),
            };

            // Text is filled in below only when ParentNodeId matches one of the known ids.
            // Otherwise the title and subtitle stay empty while the button still shows.
            var title = new Label()
            {
                Style = (Style)Application.Current.Resources["settingsInfoWebWidgetTitle"],
                FontAttributes = FontAttributes.Bold
            };

            var subtitle = new Label()
            {
                Style = (Style)Application.Current.Resources["settingsInfoAppVersionJALBEREX"]
            };

            var launchButton = new Button()
            {
                Text = "Launch platform",
                Image = "rocketicon.png",
                Padding = new Thickness(50, 0),
                WidthRequest = 250, HeightRequest = 60,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["baseAppColorDark"],
                Command = LoadWebContent
            };

            var note = new Label()
            {
                Style = (Style)Application.Current.Resources["settingsInfoAppVersionJALBEREX"],
                Text = "*Please note this will open a web page, you must have a connection to use this platform.",
                Margin = new Thickness(0, 0, 0, 20)
            };

            // ParentNodeId must not be null, since ToUpper is called on it. Upper-casing lets
            // lower-case ids match the literals. The same four ids pick the settings key in
            // DoLoadWebContent, so adding a platform needs a branch in both methods.
            if (this.ParentNodeId.ToUpper() == "2309EB70-1819-4453-90FF-8AB8921F5715")
            {
                title.Text = "The Professional Development Platform";
                subtitle.Text = "All the ideas and tools you need to strengthen your career and gain more knowledge.";
            }
            else if(this.ParentNodeId.ToUpper() == "61E9514B-FAD0-4401-A463-3975B0B720C9")
            {
                title.Text = "Mentoring Platform";
                subtitle.Text = "Find or become a mentor using our matching tools.";
            }
            else if(this.ParentNodeId.ToUpper() == "6946F870-407E-4526-9418-741599CD67D7")
            {
                title.Text = "Community Platform";
                subtitle.Text = "Join the forum for members and Special Interest Groups.";
            }
            else if (this.ParentNodeId.ToUpper() == "8BF6DD3F-EAC0-4167-9D35-5E9C7EAB56EC")
            {
                title.Text = "Members Forum";
                subtitle.Text = "Share your opinions and suggestions with the Example Guild community.";
            }

            // The add order sets the vertical order: title, subtitle, launch button, then the
            // connection note.
            stackOuter.Children.Add(title);
            stackOuter.Children.Add(subtitle);
            stackOuter.Children.Add(launchButton);
            stackOuter.Children.Add(note);

            return stackOuter;
        }

        /// <summary>
        /// Handles the launch button. Each exit path resets IsBusy before returning or before
        /// awaiting browser, navigation or alert calls, so the button works again afterwards.
        /// </summary>
        private async void DoLoadWebContent()
        {
            // A press that arrives while a launch is still running is dropped.
            if (IsBusy)
                return;

            IsBusy = true;

            var isAuthenticated = await HandleUserAuthorizationAsync(string.Empty);

            // On failure, HandleUserAuthorizationAsync has already navigated to LoginPage, so here
            // only the busy flag is cleared.
            if (!isAuthenticated)
            {
                IsBusy = false;
                return;
            }

            // Stays empty when ParentNodeId matches none of the four ids. That leads to the
            // "Problem" alert at the end.
            string url = string.Empty;

            if (this.ParentNodeId.ToUpper() == "2309EB70-1819-4453-90FF-8AB8921F5715")
            {
                // The settings key is itself read from the "pdpPlatformKey" app resource. A
                // missing record or empty value ends the launch quietly, with no alert.
                var settings = _contentRepository.GetSettingsForKey((string)Application.Current.Resources["pdpPlatformKey"]);
                if (settings == null || string.IsNullOrEmpty(settings.Value))
                {
                    IsBusy = false;
                    return;
                }
                url = settings.Value;

                // On Android this platform opens in the system browser and returns, skipping the
                // cookie fetch and in-app page. Other platforms fall through to
                // ExternalWebContentPage.
                if (Device.RuntimePlatform == Device.Android)
                {
                    IsBusy = false;
                    await Xamarin.Essentials.Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
                    return;
                }
            }
            else if (this.ParentNodeId.ToUpper() == "61E9514B-FAD0-4401-A463-3975B0B720C9")
            {
                var settings = _contentRepository.GetSettingsForKey((string)Application.Current.Resources["pldPlatformKey"]);
                if (settings == null || string.IsNullOrEmpty(settings.Value))
                {
                    IsBusy = false;
                    return;
                }
                url = settings.Value;

                // Same Android split as the first platform: system browser on Android, in-app page
                // elsewhere.
                if (Device.RuntimePlatform == Device.Android)
                {
                    IsBusy = false;
                    await Xamarin.Essentials.Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
                    return;
                }
            }
            else if (this.ParentNodeId.ToUpper() == "6946F870-407E-4526-9418-741599CD67D7")
            {
                var settings = _contentRepository.GetSettingsForKey((string)Application.Current.Resources["hlPlatformKey"]);
                if (settings == null || string.IsNullOrEmpty(settings.Value))
                {
                    IsBusy = false;
                    return;
                }
                // No Android special case here, so every platform goes through the cookie fetch
                // (on Android) and the in-app page.
                url = settings.Value;
            }
            else if (this.ParentNodeId.ToUpper() == "8BF6DD3F-EAC0-4167-9D35-5E9C7EAB56EC")
            {
                var settings = _contentRepository.GetSettingsForKey((string)Application.Current.Resources["brivolinPlatformKey"]);
                if (settings == null || string.IsNullOrEmpty(settings.Value))
                {
                    IsBusy = false;
                    return;
                }
                // The redirect path is joined with '&'. It acts as a further query parameter only
                // when the stored value already has a query string: a stored "...?t=1" with path
                // "/forum" gives "...?t=1&path=/forum".
                url = settings.Value + "&path=" + ((string)Application.Current.Resources["forumPlatformRedirectPath"]);
            }

            // Uses IsNullOrWhiteSpace, while the branches above check only IsNullOrEmpty. So a
            // stored value of " " gets past them and ends in the alert here.
            if (!string.IsNullOrWhiteSpace(url))
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Swaps in a fresh shared container so earlier cookies are dropped. The GET
                    // below stores any cookies the server sets for this URL into it.
                    MXGlobalInfo.CookieContainer = null;
                    MXGlobalInfo.CookieContainer = new global::System.Net.CookieContainer();

                    global::System.Net.Http.HttpClient httpClient = new global::System.Net.Http.HttpClient(
                        new HttpClientHandler() { CookieContainer = MXGlobalInfo.CookieContainer });

                    try
                    {
                        // The response itself is discarded; the request is made only to fill the
                        // cookie container. A failure is logged through _errorLog, and navigation
                        // still goes ahead.
                        await httpClient.GetAsync(url);
                    }
                    catch (Exception e) {
                        await _errorLog.PostErrorMessage(_contentRepository, e.Message, e.StackTrace);
                    }
                    finally
                    {
                        httpClient = null;
                    }
                }
                // Cleared before navigating, so the flag does not stay set while the web page is
                // open.
                IsBusy = false;

                // ExternalWebContentPage receives the address under the parameter key "url".
                var parameters = new NavigationParameters();
                parameters.Add("url", url);
                await _navigationService.NavigateAsync("ExternalWebContentPage", parameters);
            }
            else
            {
                IsBusy = false;
                // Shown only when no URL was built, for example when ParentNodeId matches none of
                // the four ids.
                await _dialogService.DisplayAlertAsync("Problem", "Sorry, we have a problem connecting to this service. Please try again later.", "OK");
            }


        }

        /// <summary>
        /// Builds a new AuthService from the widget's services on each call. Returns true when the
        /// user may view content. Otherwise it navigates to LoginPage and returns false, so callers
        /// only need to stop.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            var authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            var isUserLoggedIn = await authService.IsUserAuthenticatedToViewContent(nodeId);
            if (!isUserLoggedIn)
            {
                await _navigationService.NavigateAsync("LoginPage");
                return false;
            }
            return true;
        }

        public override void Cleanup()
        {

        }

    }
}
