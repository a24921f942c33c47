/*
 * Shows an external link in a web view. Initialize receives the "url" parameter, may append the
 * stored user token for publisher links, records an open_link analytics event, and starts a timer
 * that updates the loader message. Web-view callbacks then track the current address in SourceUrl
 * and switch from the progress indicator to the content once a page has loaded. Commands either
 * close the page or reset navigation to an article in the main carousel.
 */
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Models.Analytic;
using Prism.Commands;
using Prism.Navigation;
using System.Net;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels.Web
{
    public class ExternalWebContentPageViewModel : BaseViewModel
    {
        public const string PAGE_NAME = "ExternalWebContentPage";

        private readonly Repository contentRepository;
        private readonly IAnalytics analytics;
        private string _sourceUrl;
        /// <summary>
        /// Starts in loading state: progress shown, content hidden, the PDF flag on and the web
        /// flag off.
        /// </summary>
        private bool _showProgress = true;
        private bool _showContent;
        private bool _showContentWeb;
        private bool _showContentPdf = true;
        private string _loaderMessage;
        private CookieContainer _cookiesCont;


        public ExternalWebContentPageViewModel(INavigationService navigationService, Repository contentRepository, IAnalytics analytics)
            : base(navigationService)
        {
            ClosePage = new DelegateCommand(DoClosePage);
            GoToArticle = new DelegateCommand<string>(DoGoToArticle);
            this.contentRepository = contentRepository;
            this.analytics = analytics;
        }

        public DelegateCommand ClosePage { get; set; }
        public DelegateCommand<string> GoToArticle { get; set; }

        public string SourceUrl
        {
            get { return _sourceUrl; }
            set { SetProperty(ref _sourceUrl, value); }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set { SetProperty(ref _showProgress, value); }
        }

        public bool ShowContent
        {
            get { return _showContent; }
            set { SetProperty(ref _showContent, value); }
        }

        public bool ShowContentWeb
        {
            get { return _showContentWeb; }
            set { SetProperty(ref _showContentWeb, value); }
        }

        public bool ShowContentPdf
        {
            get { return _showContentPdf; }
            set { SetProperty(ref _showContentPdf, value); }
        }

        public string LoaderMessage
        {
            get { return _loaderMessage; }
            set { SetProperty(ref _loaderMessage, value); }
        }

        public CookieContainer CookiesCont
        {
            get { return _cookiesCont; }
            set { SetProperty(ref _cookiesCont, value); }
        }

        void DoClosePage()
        {
            _navigationService.GoBackAsync();
        }

        private async void DoGoToArticle(string articleId)
        {
            // An absolute URI, so the navigation stack is replaced by the main carousel with the
            // article id in its query instead of this page being popped.
            await _navigationService.NavigateAsync($"/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId={articleId}");
        }

        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                // Without a "url" parameter nothing is loaded and no timer starts.
                if (parameters != null && parameters.ContainsKey("url"))
                {
                    var url = (string)parameters["url"];

                    // Only for this one root parent id, publisher links get the stored user access
                    // token added, escaped, as a "login" query parameter after any query of their
                    // own, with "[amp]" turned back into "&" first. Every other link opens as given.
                    if ((string)Application.Current.Resources["RootParentId"] == "DED61579-D9E8-470D-862E-0EF88E9283E4"
                        && IsPublisherLink(url.Replace("[amp]", "&")) && Application.Current.Properties.ContainsKey("UserAccessToken"))
                    {
                        var link = url.Replace("[amp]", "&");
                        SourceUrl = link + (link.Contains("?") ? "&" : "?") + "login=" + System.Uri.EscapeDataString(System.Convert.ToString(Application.Current.Properties["UserAccessToken"]));
                    }
                    else
                    {
                        // Non-matching links keep any "[amp]" text unchanged.
                        SourceUrl = (string)parameters["url"];
                    }

                    // The event records the link as given, never the user's token.
                    PushEvent(url);

                    LoaderMessage = "Loading...";

                    int iterations = 0;
                    // Ticks every 10 seconds. At 10 s the first message is set again, at 20 s the
                    // "working on connecting" text, at 30 s the "problems connecting" text, and at
                    // 40 s the timer stops with that last message still shown. It runs whether or
                    // not the page has loaded.
                    Xamarin.Forms.Device.StartTimer(new System.TimeSpan(0, 0, 10), () =>
                    {
                        switch (iterations)
                        {
                            case 0:
                                LoaderMessage = "Loading...";
                                iterations++;
                                return true;
                            case 1:
                                LoaderMessage = "We’re working on connecting you to this service. Please wait…";
                                iterations++;
                                return true;
                            case 2:
                                LoaderMessage = "We seem to be having problems connecting you to this service. Please continue waiting or try again shortly.";
                                iterations++;
                                return true;
                            default:
                                iterations = 0;
                                return false;
                        }
                    });
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only absolute URIs can match; relative or malformed strings return false.
        /// </summary>
        private static bool IsPublisherLink(string url)
        {
            if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri))
            {
                return false;
            }

            var host = uri.Host;
            // Case-insensitive host check. Because the suffix starts with a dot, only subdomains
            // of that domain match, not the bare domain; the DOI resolver host must match exactly.
            return host.EndsWith(".jalberex.com", System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, "dx.doi.org", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps SourceUrl in step with in-page navigation; blank addresses are ignored.
        /// </summary>
        public void DoWebViewNavigating(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                SourceUrl = url;
            }
        }

        /// <summary>
        /// Called once a page has loaded; it switches from progress to content and nothing here
        /// switches it back.
        /// </summary>
        public void DoWebViewNavigated()
        {
            ShowContent = true;
            ShowProgress = false;
        }

        /// <summary>
        /// The event value is the opened link, tagged with the repository's current user id.
        /// </summary>
        private void PushEvent(string link)
        {
            var analyticsEvent = new AnalyticsEvent();
            analyticsEvent.Key = "open_link";
            analyticsEvent.Value = link;
            analyticsEvent.UserInfoKey = "user_authentication_id";
            analyticsEvent.UserInfoValue = contentRepository.GetCurrentUserId();
            analytics.PushNavigationEvent(analyticsEvent);
        }
    }
}
