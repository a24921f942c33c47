/*
 * Initialize reads "searchResultId", builds an ArticleHtml for that article and adds its view to
 * ContentView. The constructor subscribes four aggregator events, so their handlers run for any
 * matching publish while this instance is subscribed. Closing the page and going to the article
 * both clear the stored "SearchTerm". Closing also clears "IsSearchResultDisplayPageOpen", as does
 * returning from the video player or gallery navigation.
 */
using System.Collections.ObjectModel;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Models;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.Messages;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    /// <summary>
    /// Shows one article found by search. It turns that article's external-content, video, gallery
    /// and browser events into navigation.
    /// </summary>
    public class SearchResultDisplayPageViewModel: BaseViewModel, INavigationAware
    {
        // Variables.

        private readonly IPageDialogService _dialogService;
        private IEventAggregator _eventAggregator;
        private IFileAccessService _fileService;
        private ObservableCollection<View> _contentView;
        /// <summary>
        /// Filled in the constructor from the "GoToArticleButtonIsOnTop" resource: true means the
        /// button is shown at the bottom.
        /// </summary>
        protected bool _showGoToArticleBottom;

        // Properties.

        public ObservableCollection<View> ContentView {
            get { return _contentView; }
            set { SetProperty(ref _contentView, value); }
        }

        // Constructors.

        public SearchResultDisplayPageViewModel(INavigationService navigationService, IPageDialogService dialogService,
            IEventAggregator eventAggregator, IFileAccessService fileService) : base(navigationService)
        {
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _fileService = fileService;

            ContentView = new ObservableCollection<View>();

            ClosePage = new DelegateCommand(DoClosePage);
            GoToArticle = new DelegateCommand(DoGoToArticle);
            // Determine whether to show the button on top or bottom (based on user setting).
            ShowGoToArticleBottom = !(bool) Application.Current.Resources["GoToArticleButtonIsOnTop"];

            // Subscribing here means events can arrive before Initialize has set ArticleId.
            SubscribeEvents();
        }

        public DelegateCommand ClosePage { get; set; }
        public DelegateCommand GoToArticle { get; set; }

        public string ArticleId { get; set; }

        public bool ShowGoToArticleBottom
        {
            get { return _showGoToArticleBottom; }
            set { SetProperty(ref _showGoToArticleBottom, value); }
        }

        // Functions.

        #region Subscribe Events
        private void SubscribeEvents()
        {
            _eventAggregator.GetEvent<LoadExternalWebContentEvent>().Subscribe(LoadExternalWebContent);
            _eventAggregator.GetEvent<OpenVideoPlayerPageEvent>().Subscribe(OpenVideoPlayer);
            _eventAggregator.GetEvent<OpenExternalContentInNativeBrowserEvent>().Subscribe(OpenExternalContentInNativeBrowser);
            _eventAggregator.GetEvent<OpenImageGalleryEvent>().Subscribe(OpenImageGallery);
        }
        #endregion
        #region Subscribe Functions
        private void DoClosePage()
        {
            // Both application properties are reset before going back, and the navigation is not
            // awaited.
            Application.Current.Properties["IsSearchResultDisplayPageOpen"] = false;
            Application.Current.Properties["SearchTerm"] = string.Empty;
            _navigationService.GoBackAsync();
        }

        private async void DoGoToArticle()
        {
            Application.Current.Properties["SearchTerm"] = string.Empty;
            // The leading "/" asks Prism for an absolute navigation, which rebuilds the stack as
            // master-detail, navigation page and carousel. The carousel receives the article id as
            // goToarticleId.
            await _navigationService.NavigateAsync($"/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId={ArticleId}");
        }
        
        private void LoadExternalWebContent(string externalContentUrl)
        {
            // The URL is escaped so that any '?', '&' or '=' inside it stays part of the single
            // "url" value instead of splitting into extra parameters.
            var navigationParameters = new NavigationParameters(
                $"url={System.Uri.EscapeDataString(externalContentUrl)}");
            _navigationService.NavigateAsync("ExternalWebContentPage", navigationParameters);
        }

        private async void OpenVideoPlayer(string videoLink)
        {
            var navigationParameters = new NavigationParameters(
                $"videoLink={System.Uri.EscapeDataString(videoLink)}");
            await _navigationService.NavigateAsync("VideoPlayerPage", navigationParameters);
            // The flag is cleared only after the navigation task has completed.
            Application.Current.Properties["IsSearchResultDisplayPageOpen"] = false;
        }

        private async void OpenExternalContentInNativeBrowser(string url)
        {
            // DisplayAlertAsync returns true for "OK", and only then does the system browser open
            // the URL.
            var result = await _dialogService.DisplayAlertAsync("External Content", "You are trying to open a pdf in an external browser", "OK", "Cancel");
            if (result)
            {
                Device.OpenUri(new System.Uri(url));
            }
        }

        private async void OpenImageGallery(ImageGalleryArticleAndSelectedImageIdsMessage message)
        {
            // The article and image ids are placed in the query unescaped.
            var navigationParameters = new NavigationParameters(
                $"articleId={message.ArticleId}&imageId={message.SelectedImageId}");
            await _navigationService.NavigateAsync("GalleryPage", navigationParameters);
            Application.Current.Properties["IsSearchResultDisplayPageOpen"] = false;
        }
        #endregion

        /// <summary>
        /// Only a "searchResultId" parameter loads content. Each call adds one more view to
        /// ContentView instead of replacing what is there.
        /// </summary>
        public override void Initialize(INavigationParameters parameter) 
        {
            if (parameter != null && parameter.ContainsKey("searchResultId"))
            {
                string articleId = (string)parameter["searchResultId"];
                this.ArticleId = articleId;
                var display = new ArticleHtml(articleId, _eventAggregator, _fileService);
                // LoadSelf supplies the View that the page shows through its ContentView binding.
                ContentView.Add(display.LoadSelf());
            }
        }

    }
}
