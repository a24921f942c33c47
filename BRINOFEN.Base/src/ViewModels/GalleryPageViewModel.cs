/*
 * Backs a swipeable carousel of one article's images. The constructor sizes the carousel from the
 * screen height, chooses a native or custom navigation bar by platform, reads an app-wide flag to
 * decide on a close button, and subscribes to gallery swipe events. Initialize loads the article's
 * images through the repository, wraps each one as a GalleryImage, and can then jump to a
 * requested image. Swipe events move Position within the bounds of Items, and
 * HandlePositionChanged rebuilds the "n of m" title. Items must be loaded before swipes, image
 * lookup or title updates, because each of them reads Items.Count or Items.
 */
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models;
using BRINOFEN.Base.Models.Content;
using BRINOFEN.Base.Models.Interfaces;
using BRINOFEN.Base.Models.Structure;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    public class GalleryPageViewModel : ViewModels.MasterDetailRoot.BaseViewModel
    {
        #region -BindableProperties-
        private readonly IDeviceInfo _deviceInfo;
        private readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;
        private bool _isSwipeEnabled;
        private bool _showCloseButton;
        private bool _useCustomNavBar;
        private bool _useNativeNavBar;
        private double _carouselHeight;
        private int _position;
        private string _title;
        /// <summary>
        /// Carousel contents, replaced as a whole by Initialize with the list built in
        /// GetArticleImagesAsync.
        /// </summary>
        private ObservableCollection<NodeBase> _items;

        /// <summary>
        /// Bound by the view and wired to DoGoBack in the constructor.
        /// </summary>
        public DelegateCommand GoBack { get; set; }

        public bool IsSwipeEnabled
        {
            get => _isSwipeEnabled;
            set
            {
                SetProperty(ref _isSwipeEnabled, value);
            }
        }
        public bool ShowCloseButton
        {
            get => _showCloseButton;
            set
            {
                SetProperty(ref _showCloseButton, value);
            }
        }
        public bool UseCustomNavBar
        {
            get => _useCustomNavBar;
            set
            {
                SetProperty(ref _useCustomNavBar, value);
            }
        }
        /// <summary>
        /// The constructor always sets this to the opposite of UseCustomNavBar, so exactly one of
        /// the two bars is enabled.
        /// </summary>
        public bool UseNativeNavBar
        {
            get => _useNativeNavBar;
            set
            {
                SetProperty(ref _useNativeNavBar, value);
            }
        }
        /// <summary>
        /// The navigation task is not awaited, so the method returns before the page has been
        /// popped.
        /// </summary>
        public void DoGoBack()
        {
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Called once from the constructor, so each instance holds one subscription to the swipe
        /// event.
        /// </summary>
        private void SubscribeEvents()
        {
            _eventAggregator.GetEvent<ImageGallerySwipedEvent>().Subscribe(OnImageGallerySwiped);
        }

        /// <summary>
        /// The step is applied only if the new index stays within 0..Items.Count-1. With 5 items at
        /// Position 4, a +1 swipe (target 5) is ignored. At Position 0, a -1 swipe (target -1) is
        /// also ignored.
        /// </summary>
        private void OnImageGallerySwiped(int incrementCarouselPosBy)
        {
            if (Position + incrementCarouselPosBy >= 0 && Position + incrementCarouselPosBy <= Items.Count - 1)
            {
                Position += incrementCarouselPosBy;
            }
        }

        public double CarouselHeight
        {
            get => _carouselHeight;
            set
            {
                SetProperty(ref _carouselHeight, value);
            }
        }

        /// <summary>
        /// Zero-based index into Items; GetTitle adds one for display.
        /// </summary>
        public int Position
        {
            get => _position;
            set
            {
                SetProperty(ref _position, value);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public ObservableCollection<NodeBase> Items
        {
            get => _items;
            set
            {
                SetProperty(ref _items, value);
            }
        }
        #endregion

        public GalleryPageViewModel(IDeviceInfo deviceInfo,
                                    Repository contentRepository,
                                    IEventAggregator eventAggregator,
                                    INavigationService navigationService) : base(navigationService)
        {
            _deviceInfo = deviceInfo;
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            // The carousel uses the screen height less a fixed 50. A screen height of 800 gives
            // 750.
            CarouselHeight = _deviceInfo.ScreenHeight - 50;
            // The close button appears only when the app-wide property exists and is true. The
            // cast requires the stored value to be a bool; otherwise ShowCloseButton stays false.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("IsSearchResultDisplayPageOpen") &&
                (bool)Xamarin.Forms.Application.Current.Properties["IsSearchResultDisplayPageOpen"])
            {
                ShowCloseButton = true;
            }

            // iOS gets the native navigation bar; every other platform gets the custom one.
            if (Device.RuntimePlatform == "iOS")
            {
                UseCustomNavBar = false;
                UseNativeNavBar = true;
            }
            else
            {
                UseCustomNavBar = true;
                UseNativeNavBar = false;
            }

            GoBack = new DelegateCommand(DoGoBack);
            SubscribeEvents();
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            if (parameters != null && parameters.ContainsKey("articleId"))
            {
                // The load is awaited, so Items is set before the imageId lookup below runs.
                Items = await GetArticleImagesAsync((string)parameters["articleId"]);
            }
            // If no image has the requested id, Position keeps its current value, which is 0 for a
            // new instance.
            if (parameters.ContainsKey("imageId"))
            {
                var image = Items.FirstOrDefault(i => i.Id == (string)parameters["imageId"]);
                if (image != null)
                {
                    // Zero-based index: the third image in Items gives Position 2.
                    Position = Items.IndexOf(image);
                }
            }
        }

        /// <summary>
        /// Only the Id is copied from each repository image. Each GalleryImage also receives the
        /// repository, event aggregator and device info. The gallery keeps the order the repository
        /// returns.
        /// </summary>
        private async Task<ObservableCollection<NodeBase>> GetArticleImagesAsync(string articleId)
        {
            var articleImages = await _contentRepository.GetArticleImagesAsync(articleId);
            var gallery = new ObservableCollection<NodeBase>();

            foreach (var image in articleImages)
            {
                gallery.Add(new GalleryImage(_contentRepository, _eventAggregator, _deviceInfo) { Id = image.Id });
            }
            return gallery;
        }

        /// <summary>
        /// Title is rebuilt from the Position property and the current item count.
        /// </summary>
        public void HandlePositionChanged(int position)
        {
            Title = GetTitle();
        }

        private string GetTitle()
        {
            // For example, Position 2 with 5 items gives "3 of 5".
            return $"{Position + 1} of {Items.Count}";
        }
    }
}
