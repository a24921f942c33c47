/*
 * Builds a titled strip of article tiles. LoadSelf reads the widget record by Id, runs its
 * DataQuery for articles, and deserializes StyleProperties into CarouselWidgetSettings to find the
 * folder whose name becomes the heading. Each article is mapped into a TemplateWidgetNode in
 * CarouselItems, which both view builders read, so it is filled before either runs. Phones get a
 * swipeable CarouselView bound to those items; every other idiom gets a fixed three-column Grid
 * built from the first three items. In both views a tap asks a new AuthService to authorize the
 * article and, if allowed, navigates to the master carousel page with that article id.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Templates;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// Target of the JSON in the widget's StyleProperties; CarouselParentId is looked up in the
    /// Folder table to title the strip.
    /// </summary>
    public class CarouselWidgetSettings
    {
        public string CarouselParentId { get; set; }
    }

    public class CarouselViewWidget : WidgetBase, IAuthorizableContent
    {
        private IEventAggregator _eventAggregator;
        private Repository _contentRepository;
        private StringsManager _stringsManager;
        private INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;

        public ObservableCollection<TemplateWidgetNode> CarouselItems { get; set; }
        public CarouselWidgetSettings WidgetSettings { get; set; }

        /// <summary>
        /// Reassigned for every tile. Each += stores the delegate value held at that moment, so
        /// later reassignment does not change tiles already wired.
        /// </summary>
        EventHandler ItemTappedHandler;

        public CarouselViewWidget(IEventAggregator eventAggregator,
            Repository contentRepository,
            StringsManager stringsManager,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IErrorLog errorLog)
        {
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _stringsManager = stringsManager;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _errorLog = errorLog;
        }

        public override View LoadSelf()
        {
            var widget = _contentRepository.GetWidgetById(Id);
            var childArticlesOfSelectedMenuItem = _contentRepository.GetArticleHtmlsByQuery(widget.DataQuery);
            WidgetSettings = InstantiateSettings(widget.StyleProperties);

            // The heading text is the name of the Folder node named in the settings, not of the
            // widget itself.
            var title = _contentRepository.GetNodeNameByIdAndTableName(WidgetSettings.CarouselParentId, "Folder");
            var collectionTitle = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 15),
                Text = title,
                FontSize = 24,
                FontFamily = (String)Application.Current.Resources["BaseFontBold"]
            };

            ObservableCollection<TemplateWidgetNode> _templateItems = new ObservableCollection<TemplateWidgetNode>();
            // Each article becomes a node; a missing image record makes the ?. yield null, and
            // that null location is handed to ImageHandler.
            foreach (var relatedArticle in childArticlesOfSelectedMenuItem)
            {
                var imageUrl = _contentRepository.GetImageLocationById(relatedArticle.ImageId)?.Location;
                
                _templateItems.Add(new TemplateWidgetNode
                {
                    Id = relatedArticle.Id,
                    Title = relatedArticle.Name,
                    SubTitle = relatedArticle.Summary,
                    ImagePath = ImageHandler.GetImageLocation(imageUrl)
                });
                
                imageUrl = null; // Release the string object
            }


            // Assigned before the builders run because the grid iterates CarouselItems and the
            // carousel binds to it as ItemsSource.
            CarouselItems = _templateItems;
            View collectionView;
            // Only TargetIdiom.Phone gets the swipeable carousel; tablet, desktop and any other
            // idiom get the grid.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                collectionView = InstantiateCarouselView();
            }
            else
            {
                collectionView = InstantiateGrid();
            }

            StackLayout stackLayout = new StackLayout();
            stackLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            stackLayout.Children.Add(collectionTitle);
            stackLayout.Children.Add(collectionView);
            // A negative horizontal margin widens the strip by 15 units past each side of its
            // container.
            stackLayout.Margin = new Thickness(-15, 0);

            return stackLayout;
        }

        private View InstantiateGrid()
        {
            // One row 370 units tall and three star columns of equal width, so a 900-wide grid
            // gives each tile 300.
            Grid horizontalCarousel = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            horizontalCarousel.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(370, GridUnitType.Absolute)
            });
            horizontalCarousel.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            horizontalCarousel.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            horizontalCarousel.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            int colIndex = 0;

            // Tiles fill columns 0, 1 and 2 in item order; with fewer than three items the
            // remaining columns stay empty, and extra items are dropped.
            foreach (TemplateWidgetNode carouselItem in CarouselItems)
            {
                // RetryCount is 0, so a failed download is not retried, and loaded images are
                // cached for 30 days.
                CachedImage cachedImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 400,
                    HeightRequest = 200,
                    Aspect = Aspect.AspectFill,
                    CacheDuration = TimeSpan.FromDays(30),
                    DownsampleToViewSize = true,
                    RetryCount = 0,
                    RetryDelay = 250,
                    Source = carouselItem.ImagePath
                };

                Label collectionItemTitle = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = (string)Application.Current.Resources["BaseFontBold"],
                    FontSize = 18,
                    Margin = new Thickness(0, 15),
                    Text = carouselItem.Title
                };

                Label collectionItemSubtitle = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 3,
                    Text = carouselItem.SubTitle
                };

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                StackLayout stackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 400,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(20, 0)
                };

                // The lambda captures this iteration's carouselItem, since foreach gives each pass
                // its own variable, so every tile opens its own article.
                ItemTappedHandler = async (sender, e) =>
                {
                    if (!await HandleUserAuthorizationAsync(carouselItem.Id))
                        return;

                    // The leading slash makes this an absolute Prism navigation, which replaces
                    // the current navigation stack rather than pushing onto it.
                    await _navigationService.NavigateAsync("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId=" + carouselItem.Id);
                };
                tapGestureRecognizer.Tapped += ItemTappedHandler;

                stackLayout.Children.Add(cachedImage);
                stackLayout.Children.Add(collectionItemTitle);
                stackLayout.Children.Add(collectionItemSubtitle);
                stackLayout.GestureRecognizers.Add(tapGestureRecognizer);

                // Placed at column colIndex in the single row 0.
                horizontalCarousel.Children.Add(stackLayout, colIndex, 0);
                colIndex++;
                //break if we reach max tiles for this homescreen
                if (colIndex >= 3)
                    break;
            }

            return horizontalCarousel;
        }

        private CarouselView InstantiateCarouselView()
        {
            // A horizontal layout with mandatory single, centred snapping stops on one item per
            // swipe, and the 40-unit peek insets leave neighbours partly visible.
            var carouselView = new CarouselView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 370,
                PeekAreaInsets = new Thickness(40),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemsSource = CarouselItems,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                    SnapPointsAlignment = SnapPointsAlignment.Center,
                    SnapPointsType = SnapPointsType.MandatorySingle
                }
            };

            // The factory runs for each realized item, so every element here is per item and takes
            // its data from bindings to TemplateWidgetNode property names.
            carouselView.ItemTemplate = new DataTemplate(() =>
            {
                CachedImage cachedImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 400,
                    HeightRequest = 200,
                    Aspect = Aspect.AspectFill,
                    CacheDuration = TimeSpan.FromDays(30),
                    DownsampleToViewSize = true,
                    RetryCount = 0,
                    RetryDelay = 250
                };
                cachedImage.SetBinding(CachedImage.SourceProperty, "ImagePath");

                Label itemTitle = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = (string)Application.Current.Resources["BaseFontBold"],
                    FontSize = 18,
                    Margin = new Thickness(0, 15)
                };
                itemTitle.SetBinding(Label.TextProperty, "Title");

                // Subtitles are cut with an ellipsis after 2 lines on tablets and 3 on other
                // idioms.
                Label itemSubtitle = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = Device.Idiom == TargetIdiom.Tablet ? 2 : 3
                };

                itemSubtitle.SetBinding(Label.TextProperty, "SubTitle");

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                StackLayout stackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 370,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(20, 0)
                };                

                // The item is the tapped view's binding context, so a neighbour peeking at the side
                // opens itself, not the item the carousel sits on.
                ItemTappedHandler = async (sender, e) =>
                {
                    // Returns when the carousel has no items.
                    if (carouselView == null || carouselView.ItemsSource == null || carouselView.ItemsSource.GetCount() == 0)
                        return;

                    TemplateWidgetNode currentItem = (TemplateWidgetNode)stackLayout.BindingContext;
                    
                    // Authorization runs per tap; a refused article stops before navigation.
                    if (!await HandleUserAuthorizationAsync(currentItem.Id))
                        return;

                    await _navigationService.NavigateAsync("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId=" + currentItem.Id);
                };
                tapGestureRecognizer.Tapped += ItemTappedHandler;

                stackLayout.Children.Add(cachedImage);
                stackLayout.Children.Add(itemTitle);
                stackLayout.Children.Add(itemSubtitle);
                stackLayout.GestureRecognizers.Add(tapGestureRecognizer);
                
                return stackLayout;
            });

            return carouselView;
        }

        public override void Cleanup()
        {

        }

        /// <summary>
        /// Plain JSON deserialization; a JSON text of "null" yields null, which LoadSelf then
        /// dereferences for CarouselParentId.
        /// </summary>
        private CarouselWidgetSettings InstantiateSettings(string styleProperties)
        {
            return JsonConvert.DeserializeObject<CarouselWidgetSettings>(styleProperties);
        }

        /// <summary>
        /// Builds a fresh AuthService from this widget's dependencies on every call and returns its
        /// verdict for the node.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            AuthService _authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            return await _authService.HandleUserAuthorizationAsync(nodeId);
        }
    }
}
