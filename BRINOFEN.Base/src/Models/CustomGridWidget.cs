/*
 * Builds a scrolling home-style menu: a logo, a divider, the root folder's name and a grid of
 * tappable tiles, one per folder returned by the widget's data query. LoadSelf reads the widget
 * record and its StyleProperties JSON, which maps folder Ids to tile images, then lays tiles out
 * row by row. A tap on any part of a tile runs ChildItemSelected with the folder Id.
 * DoChildItemSelected checks authorization through AuthService and then publishes navigation
 * events for other parts of the app to act on. The widget only publishes events and subscribes to
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BRINOFEN.Base.Services.Interfaces;
using Prism.Navigation;
using Prism.Services;
using Prism.Events;
using Prism.Commands;
using Xamarin.Forms;
using Newtonsoft.Json;
using BRINOFEN.Base.Models.Interfaces;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Services;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// Shape of the JSON held in the widget's StyleProperties; Newtonsoft fills IdToImageMapping
    /// from a matching property name, ignoring case.
    /// </summary>
    public class CustomGriWidgetSettings
    {
        public List<Idtoimagemapping> IdToImageMapping { get; set; }
    }

    /// <summary>
    /// One entry pairing a folder Id with the image source shown on that folder's tile.
    /// </summary>
    public class Idtoimagemapping
    {
        public string Id { get; set; }
        public string Image { get; set; }
    }

    public class CustomGridWidget : WidgetBase, IAuthorizableContent
    {
        readonly IEventAggregator _eventAggregator;
        readonly Repository _contentRepository;
        readonly StringsManager _stringsManager;
        readonly INavigationService _navigationService;
        readonly IPageDialogService _dialogService;
        readonly IErrorLog _errorLog;
        readonly IDeviceInfo _deviceInfo;

        public CustomGriWidgetSettings WidgetSettings { get; set; }
        public DelegateCommand<string> ChildItemSelected { get; set; }

        public CustomGridWidget(
		IEventAggregator eventAggregator,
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
            // Resolved through the Xamarin DependencyService rather than the constructor; only
            // ScreenWidth is read from it, to size the grid.
            _deviceInfo = DependencyService.Get<IDeviceInfo>();
            // Each tile's tap recognizer binds to this one command, passing the tapped folder's Id
            // as the parameter.
            ChildItemSelected = new DelegateCommand<string>(DoChildItemSelected);
        }

        public override View LoadSelf()
        {
            var widget = _contentRepository.GetWidgetById(Id);
            var list = _contentRepository.GetFoldersByQuery(widget.DataQuery);
            // The title above the grid comes from the latest folder under the RootParentId
            // resource, not from the queried folders.
            var rootFolder = _contentRepository.GetLatestFolderByParent(Application.Current.Resources["RootParentId"] as string);

            // Parsed on every load, so a change to StyleProperties takes effect the next time the
            // view is built.
            WidgetSettings = InstantiateSettings(widget.StyleProperties);
            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["baseAppColorDark"]
            };

            var topStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["baseAppColorDark"]
            };

            Image melrabexImage = new Image{ Source = "cintralogo.png", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(20)};


            BoxView horizontalLine = new BoxView
            {   HeightRequest = 1,
                BackgroundColor = Color.FromHex("#009EE3")
            };


            var titleLabel = new Label {
                Text = rootFolder.Name.ToUpper(),
                Style = (Style)Application.Current.Resources["customGridWidgetTitleStyle"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // Phones get two columns and tablets three.
            var columnCount = 2;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                columnCount = 3;
            }
            
            // Ceiling division, so a partly filled last row still gets a row; e.g. 7 folders in 2
            // columns gives 3 rows plus 1 for the remainder, 4 in all.
            var rowsCount = list.Count / columnCount;
            if (list.Count % columnCount > 0)
            {
                rowsCount++;
            }
            var gridControls = new Grid
            {
                Padding = 1,
                ColumnSpacing = 1,
                RowSpacing = 1,
                HeightRequest = _deviceInfo.ScreenWidth / columnCount * rowsCount,
                BackgroundColor = Color.FromHex("#009EE3")
            };

            for (int i = 0; i < columnCount; i++)
            {
                 gridControls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            for (int i = 0; i < rowsCount; i++)
            {
                gridControls.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }

            // Runs through the query results in order, so folders fill the grid left to right and
            // then top to bottom.
            int folderIndexToRetrieve = 0;
            for (int y = 0; y < rowsCount; y++)
            {
                for (int x = 0; x < columnCount; x++)
                {
                    // Stops the last row early when the folders run out, leaving its trailing
                    // cells empty.
                    if (list.Count() <= folderIndexToRetrieve)
                        break;
                    var currentNode = list[folderIndexToRetrieve];

                    Image currentImage = new Image
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Source = WidgetSettings.IdToImageMapping.FirstOrDefault(mapping => mapping.Id == currentNode.Id)?.Image,
                        Aspect = Aspect.AspectFit
                    };

                    
                    var tileTitleLabel = new Label
                    {
                        Text = currentNode.Name.ToUpper(),
                        Style = (Style)Application.Current.Resources["customGridWidgetTitleStyle"],
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
            
                    var parentStack = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };


                    StackLayout tile = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = (Color)Application.Current.Resources["baseAppColorDark"]
                    };

                    // One recognizer is shared by the label, image and tile, so a tap anywhere on
                    // the tile sends the same folder Id.
                    var gesture = new TapGestureRecognizer
                    {
                        Command = this.ChildItemSelected,
                        CommandParameter = currentNode.Id,
                    };
                    tileTitleLabel.GestureRecognizers.Add(gesture);
                    currentImage.GestureRecognizers.Add(gesture);
                    tile.GestureRecognizers.Add(gesture);

                    parentStack.Children.Add(currentImage);
                    parentStack.Children.Add(tileTitleLabel);
                    tile.Children.Add(parentStack);
                    gridControls.Children.Add(tile, x, y);
                    folderIndexToRetrieve++;

                    // On tablets, once the eighth folder is placed, a plain tile in the background
                    // colour goes into the next column of the same row; with three columns the
                    // eighth folder sits at column 1 of row 2, so this fills column 2.
                    if (Device.Idiom == TargetIdiom.Tablet && folderIndexToRetrieve == 8)
                    {
                        StackLayout tabletEmptyTile = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = (Color)Application.Current.Resources["baseAppColorDark"]
                        };
                        gridControls.Children.Add(tabletEmptyTile, x + 1, y);
                    }
                }
            }

            // Order of adding fixes the vertical order: logo, blue line, title, then the grid.
            topStack.Children.Add(melrabexImage);
            topStack.Children.Add(horizontalLine);
            topStack.Children.Add(titleLabel);
            topStack.Children.Add(gridControls);

            scrollView.Content = topStack;

            return scrollView;
        }

        /// <summary>
        /// Async void because a command handler calls it; nothing waits on it, and it returns
        /// quietly when AuthService refuses access.
        /// </summary>
        private async void DoChildItemSelected(string nodeId)
        {
            var userIsAuthorized = await HandleUserAuthorizationAsync(nodeId);
            if (userIsAuthorized == false)
            {
                return;
            }

            // The message carries the parent folder to open plus the tapped Id as the position
            // within it; the title is left empty.
            var payload = new ContentNavigationAndPositionMessage
            {
                NodeId = await _contentRepository.GetParentFolderIdForNodeIdAsync(nodeId),
                NodeTitle = "",
                NodeIdForPosition = nodeId
            };
            _eventAggregator.GetEvent<ContentMenuNavigationAndPositionEvent>().Publish(payload);
            // Published after the navigation event, passing the tapped Id so listeners can move
            // their selection to it.
            _eventAggregator.GetEvent<SyncSelectedMenuItemToCarouselPosEvent>().Publish(nodeId);
        }

        private CustomGriWidgetSettings InstantiateSettings(string styleProperties)
        {
            return JsonConvert.DeserializeObject<CustomGriWidgetSettings>(styleProperties);
        }

        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            // A new AuthService is built on each call from this widget's own dependencies, and the
            // answer is passed back unchanged.
            var authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            return await authService.HandleUserAuthorizationAsync(nodeId);
        }

        /// <summary>
        /// The widget holds no subscriptions, so there is nothing to undo here.
        /// </summary>
        public override void Cleanup()
        {
            
        }
    }
}
