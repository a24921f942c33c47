/*
 * Builds a grid of content cards for a home-page widget and routes taps on those cards to
 * navigation events. LoadSelf reads the widget record from the repository and parses its JSON
 * style settings. It then runs the widget's data query for either the child folders or the
 * articles of ParentNodeId, and turns each result into a template node with an image path and a
 * formatted date. The chosen branch also sets current_level, which the tap handler later reads to
 * decide between folder navigation and opening an article. Cell height and view height are
 * computed per platform from shared layout helpers before the view is returned.
 */
using BRINOFEN.Base.CustomRenderers;
using CollectionView = BRINOFEN.Base.CustomRenderers.CollectionView;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Models.Templates;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// Style options for a collection widget, filled by deserialising the widget's StyleProperties
    /// JSON; CellType is compared against "Feed" and "Issue" elsewhere, and a zero CellHeight or
    /// ImageAspect is replaced by an app resource default after parsing.
    /// </summary>
    public class CollectionWidgetSettings
    {
        public string CellType { get; set; }
        public int CellHeight { get; set; }
        public float ImageAspect { get; set; }

        public CollectionWidgetSettings() { }  
    }
}

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// Widget that satisfies IAuthorizableContent by handing each authorization check to a newly
    /// built AuthService.
    /// </summary>
    internal class CollectionViewWidget : WidgetBase, IAuthorizableContent
    {
        /// <summary>
        /// Level markers stored in current_level: zero means the items are folders and one means
        /// articles; the value is also copied into each template node's LevelIdentifier.
        /// </summary>
        private const int IDENTIFIER_LEVEL_ZERO = 0;
        private const int IDENTIFIER_LEVEL_ONE = 1;

        private IEventAggregator _eventAggregator;
        private Repository _contentRepository;
        private StringsManager _stringsManager;
        private INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;
        private EventHandler ImageTappedHandler;
        /// <summary>
        /// Stays -1 until LoadSelf runs; the tap handler treats any value other than zero,
        /// including -1, as the article case.
        /// </summary>
        int current_level = -1;

        public CollectionViewWidget(IEventAggregator eventAggregator, Repository contentRepository, StringsManager stringsManager, INavigationService navigationService, IPageDialogService dialogService, IErrorLog errorLog)
        {
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _stringsManager = stringsManager;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _errorLog = errorLog;
        }
        public CollectionWidgetSettings WidgetSettings { get; set; }

        public override View LoadSelf()
        {
            List<CollectionViewNode> widgetNodes = new List<CollectionViewNode>();
            // WidgetSettings is assigned here because the cell type, height and aspect read
            // further down all come from it.
            Models.Widget nodeWidget = _contentRepository.GetWidgetById(Id);
            WidgetSettings = InstantiateSettings(nodeWidget.StyleProperties);
            // The parent folder name is reused as every article's ParentName, so the per-article
            // parent lookup is skipped when this name is known.
            var homeFolder = _contentRepository.GetFolderName(ParentNodeId);
            string homeFolderName = homeFolder?.Name;
            // The widget name picks the data source: a name containing "Folder" lists subfolders,
            // and any other name lists articles.
            if (nodeWidget.Name.Contains("Folder"))
            {
                // The [NODE_ID] placeholder becomes the quoted parent id with single quotes
                // doubled, so abc's becomes 'abc''s'; a null id yields ''.
                List<Folder> folders = _contentRepository.GetFoldersByQuery(nodeWidget.DataQuery.Replace("[NODE_ID]", "'" + ParentNodeId?.Replace("'", "''") + "'"));
                const int MAXALLOWEDWIDGETS = 51;
                // A list of 60 folders is cut to its first 51, while exactly 51 passes through
                // unchanged, so at most 51 cards are built.
                if (folders.Count >= MAXALLOWEDWIDGETS)
                {
                    folders = folders.GetRange(0, MAXALLOWEDWIDGETS);
                }
                current_level = IDENTIFIER_LEVEL_ZERO;
                foreach (var folder in folders)
                {
                    string widgetImage = string.Empty;
                    // Feed cells prefer the folder's latest cover image and fall back to the
                    // folder's own image when the repository returns none.
                    if (WidgetSettings != null && WidgetSettings.CellType == "Feed")
                    {
                        widgetImage = _contentRepository.GetCoverImageIdForContinuousPublishing(folder.Id);
                        if (string.IsNullOrWhiteSpace(widgetImage))
                        {
                            widgetImage = folder.ImageId;
                        }
                    }
                    else
                    {
                        widgetImage = folder.ImageId;
                    }
                    // ParentName here is the folder's own name, looked up again by its id, not the
                    // home folder's name.
                    widgetNodes.Add(new CollectionViewNode { Id = folder.Id, Name = folder.Name, Summary = folder.Subtitle, ImageId = widgetImage, PublishedDate = folder.PublishedDate, IsDownloaded = folder.IsDownloaded, ParentName = _contentRepository.GetFolderName(folder.Id)?.Name });
                }
                folders = null;
            }
            else
            {
                var widgetArticles = _contentRepository.GetArticleHtmlsByQuery(nodeWidget.DataQuery.Replace("[NODE_ID]", "'" + ParentNodeId?.Replace("'", "''") + "'"));
                current_level = IDENTIFIER_LEVEL_ONE;
                foreach (var childWidgetNode in widgetArticles)
                {
                    // Articles without an image borrow their first embedded image id. ParentName
                    // falls back to a per-article parent lookup only when the home folder name is
                    // blank, and every article is marked downloaded.
                    widgetNodes.Add(new CollectionViewNode { Id = childWidgetNode.Id, Name = childWidgetNode.Name, Summary = childWidgetNode.Summary, PublishedDate = childWidgetNode.PublishedDate, ImageId = GetFirstImageForParentIfImageNotSet(childWidgetNode), ParentName = string.IsNullOrWhiteSpace(homeFolderName) ? _contentRepository.GetParentFolderForNodeId(childWidgetNode.Id)?.Name : homeFolderName, IsDownloaded = true });
                }
            }

            // The OrderCollectionItemsByDate resource must hold a bool; when it is true, items are
            // sorted in descending order on their raw PublishedDate value before rendering.
            if ((bool)Application.Current.Resources["OrderCollectionItemsByDate"])
            {
                widgetNodes = widgetNodes.OrderByDescending(x => x.PublishedDate).ToList();
            }

            List<TemplateWidgetNode> templateNodes = new List<TemplateWidgetNode>();

            foreach (var widgetNode in widgetNodes)
            {
                // A missing image record yields a null location, which is passed on to
                // ImageHandler as is.
                var imageLocation = _contentRepository.GetImageLocationById(widgetNode.ImageId)?.Location;
                // Every node gets the same LevelIdentifier, taken from the branch chosen above,
                // and a date reformatted by FormatDateText.
                templateNodes.Add(new TemplateWidgetNode
                {
                    Id = widgetNode.Id,
                    LevelIdentifier = current_level,
                    Title = widgetNode.Name,
                    SubTitle = widgetNode.Summary,
                    ImagePath = ImageHandler.GetImageLocation(imageLocation, 0),
                    PublishedDate = FormatDateText(widgetNode.PublishedDate),
                    ParentName = widgetNode.ParentName,
                    IsDownloaded = widgetNode.IsDownloaded
                });
                imageLocation = null;
            }

            CollectionView collectionView = new CollectionView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                CellType = WidgetSettings.CellType,
                CellHeight = WidgetSettings.CellHeight,
                ImageAspect = WidgetSettings.ImageAspect
            };

            // Columns depend on the item count and cell type; this value is used only for the
            // Android cell height below.
            int columns = MXGlobalInfo.GetInstance().CalculateColletctionViewColumns(templateNodes.Count, WidgetSettings.CellType);

            float collectionViewHeight = CalculateCollectionViewHeight(templateNodes.Count);

            // iOS keeps the computed height plus a fixed 100. Android instead recomputes the cell
            // height and adds a per-item adjustment taken from a resource that differs for tablet
            // and phone.
            if (Device.RuntimePlatform == "iOS")
            {
                collectionView.HeightRequest = collectionViewHeight + 100;
            }
            if (Device.RuntimePlatform == "Android")
            {
                collectionView.CellHeight = (int)Math.Round(MXGlobalInfo.GetInstance().CalculateSingleItemHeight(columns, WidgetSettings.CellType, WidgetSettings.ImageAspect));

                int yAdjust = (Device.Idiom == TargetIdiom.Tablet) ? (int)Application.Current.Resources["CollectionViewAndroidCellHeightAdjust"] : (int)Application.Current.Resources["CollectionViewAndroidCellHeightAdjustPhone"];

                // Example: 6 items with a phone adjustment of 20 add 120 to the computed height.
                collectionViewHeight += (templateNodes.Count * yAdjust);
                collectionView.HeightRequest = collectionViewHeight;
            }

            // The handler is attached to this view instance only, and each LoadSelf call creates a
            // new view with its own subscription.
            collectionView.ItemSelected += DoCollectioTemplateItemTapped;

            if (templateNodes != null)
            {
                collectionView.Items = templateNodes;
            }
            widgetNodes = null;
            templateNodes = null;

            return collectionView;
        }

        /// <summary>
        /// Parses the stored date with the current culture and renders it as day, full month name
        /// and four-digit year; unparseable or null input gives an empty string.
        /// </summary>
        private string FormatDateText(string publishedDate)
        {
            if (DateTime.TryParse(publishedDate, out DateTime result))
            {
                return result.ToString("dd MMMM yyyy");
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the article's own image id when one is set, and otherwise asks the repository
        /// for the first image inside the article.
        /// </summary>
        private string GetFirstImageForParentIfImageNotSet(ArticleHtml articleContnentNode)
        {
            if (string.IsNullOrEmpty(articleContnentNode.ImageId))
            {
                return _contentRepository.GetFirstArticleImageId(articleContnentNode.Id);
            }
            else
            {
                return articleContnentNode.ImageId;
            }
        }
        /// <summary>
        /// Deserialises the style JSON and fills zero values with app resource defaults; the aspect
        /// resource is stored as a double, which is why it is cast to double before narrowing to
        /// float.
        /// </summary>
        private CollectionWidgetSettings InstantiateSettings(string styleProperties)
        {
            CollectionWidgetSettings settings = JsonConvert.DeserializeObject<CollectionWidgetSettings>(styleProperties);
            if (settings.ImageAspect == 0)
            {
                settings.ImageAspect = (float)(double)Application.Current.Resources["templateImageAspect"];
            }
            if (settings.CellHeight == 0)
            {
                settings.CellHeight = (int)Application.Current.Resources["CollectionViewTextAreaHeight"];
            }
            return settings;
        }

        /// <summary>
        /// Adds up full rows at item height plus 10 of spacing each, then adds one item height
        /// without spacing for a partial last row. Example: 7 items in 3 columns at height 200 give
        /// 2 full rows, so 400 + 20 = 420, plus 200 for the leftover item, for a total of 620.
        /// </summary>
        private float CalculateCollectionViewHeight(int collectionItemsCount)
        {
            int columns = MXGlobalInfo.GetInstance().CalculateColletctionViewColumns(collectionItemsCount, WidgetSettings.CellType);
            float cellHeightPlusImageSpacers = MXGlobalInfo.GetInstance().CalculateSingleItemHeight(columns, WidgetSettings.CellType, WidgetSettings.ImageAspect);
            int completeRows = collectionItemsCount / columns;
            float totalCollectionViewHeight = completeRows * cellHeightPlusImageSpacers + (completeRows * 10);

            if (collectionItemsCount % columns > 0)
            {
                totalCollectionViewHeight += cellHeightPlusImageSpacers;
            }
            return totalCollectionViewHeight;
        }

        /// <summary>
        /// Routes a tap by current_level once the item passes authorization. Folder taps publish
        /// navigation events whose type depends on platform, cell type and resources, while article
        /// taps publish a MenuItemTappedEvent with the node id.
        /// </summary>
        private async void DoCollectioTemplateItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            // Ignores null events and items with a blank Id; SelectedItem is cast to
            // TemplateWidgetNode throughout.
            if ((e == null) || (string.IsNullOrWhiteSpace(((TemplateWidgetNode)e.SelectedItem).Id)))
            {
                return;
            }
            
            // Navigation stops when authorization fails, and any follow-up is left to AuthService.
            if (!await HandleUserAuthorizationAsync(((TemplateWidgetNode)e.SelectedItem).Id))
            {
                return;
            }

            if (current_level == IDENTIFIER_LEVEL_ZERO)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    // On iOS, Feed cells send a position message so the target opens at the child
                    // with the most recent date.
                    if (sender is CollectionView && ((CollectionView)sender).CellType == "Feed")
                    {
                        var navigationEvent = new ContentNavigationAndPositionMessage() { NodeId = ((TemplateWidgetNode)e.SelectedItem).Id, NodeTitle = ((TemplateWidgetNode)e.SelectedItem).Title, NodeIdForPosition = _contentRepository.GetChildIdWithMostRecentDate(((TemplateWidgetNode)e.SelectedItem).Id) };
                        _eventAggregator.GetEvent<ContentMenuNavigationAndPositionEvent>().Publish(navigationEvent);
                    }
                    else
                    {
                        var navigationEvent = new ContentNavigationMessage() { NodeId = ((TemplateWidgetNode)e.SelectedItem).Id, NodeTitle = ((TemplateWidgetNode)e.SelectedItem).Title };
                        _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(navigationEvent);

                        // The carousel also receives the same message when the app has several
                        // publications or the cell type is Issue.
                        if ((bool)Application.Current.Resources["HasMultiplePublications"] || sender is CollectionView && ((CollectionView)sender).CellType == "Issue")
                        {
                            _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(navigationEvent);
                        }                        
                    }
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    // On Android, the position message is chosen by the
                    // shouldHomeTemplateCellOpenArticle resource instead of the cell type, except
                    // for items whose parent name contains AEROSPACE; a null parent name counts as
                    // not containing it.
                    if ((bool)Application.Current.Resources["shouldHomeTemplateCellOpenArticle"] && !(((TemplateWidgetNode)e.SelectedItem).ParentName?.Contains("AEROSPACE") ?? false))
                    {
                        var navigationEvent = new ContentNavigationAndPositionMessage() { NodeId = ((TemplateWidgetNode)e.SelectedItem).Id, NodeTitle = ((TemplateWidgetNode)e.SelectedItem).Title, NodeIdForPosition = _contentRepository.GetChildIdWithMostRecentDate(((TemplateWidgetNode)e.SelectedItem).Id) };
                        _eventAggregator.GetEvent<ContentMenuNavigationAndPositionEvent>().Publish(navigationEvent);
                    }
                    else
                    {
                        var navigationEvent = new ContentNavigationMessage() { NodeId = ((TemplateWidgetNode)e.SelectedItem).Id, NodeTitle = ((TemplateWidgetNode)e.SelectedItem).Title };
                        _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(navigationEvent);

                        if ((bool)Application.Current.Resources["HasMultiplePublications"] || sender is CollectionView && ((CollectionView)sender).CellType == "Issue")
                        {
                            _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(navigationEvent);
                        }
                    }
                }
            }
            else
            {
                // Article taps carry only the node id.
                var message = new ItemTappedMessage() { NodeId = ((TemplateWidgetNode)e.SelectedItem).Id };
                _eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(message);
            }
        }

        /// <summary>
        /// Returns false only when there is no authorized user and the content is not free, after
        /// pushing LoginPage; free content or an authorized user returns true.
        /// </summary>
        private async Task<bool> HandleAuthenticationRequiredEvent(bool isFreeContent)
        {
            bool canNavigate = true;
            Models.Profile.AppUser user = _contentRepository.GetCurrentUser();

            if (user == null || !user.IsAuthorized)
            {
                if (!isFreeContent)
                {
                    await _navigationService.NavigateAsync("LoginPage");
                    canNavigate = false;
                }
            }
            return canNavigate;
        }

        /// <summary>
        /// Builds a new AuthService from this widget's dependencies on each call and returns its
        /// verdict for the node.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            AuthService authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            return await authService.HandleUserAuthorizationAsync(nodeId);
        }

        public override void Cleanup()
        {
        }
    }
}
