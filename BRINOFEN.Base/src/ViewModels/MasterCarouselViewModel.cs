/*
 * Builds and drives a swipeable carousel of content pages for one folder, group or the root.
 * LoadCarousel assembles a fresh list of NodeBase pages: an optional widget-layout page first,
 * then child pages collected recursively through subfolders, then an optional back cover. It
 * assigns that list to Items and may move Position to a requested node. Items and Position are the
 * shared state that most handlers and commands read. Some event-aggregator subscriptions last for
 * the object's lifetime, while others are added by SubscribeContentEvents and removed by
 * UnsubscribeEvents while the carousel is on screen. HandlePositionChanged, called with each new
 * index, refreshes the article flags, the title, the user-content state, analytics and the menu
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Models;
using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Models.Content.BackCovers;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.Enums;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Services;
using System.Threading.Tasks;

namespace BRINOFEN.Base.ViewModels
{
    /// <summary>
    /// Position is a zero-based index into Items. Reflection builds pages and widgets from
    /// repository table and class names, so the model classes must keep the constructor shapes used
    /// below.
    /// </summary>
    public class MasterCarouselViewModel : MasterDetailRoot.BaseViewModel, IAuthorizableContent
    {
        /// <summary>
        /// Navigation parameter read in Initialize. Its value is an article id: the article's
        /// master parent folder is loaded and the carousel opens on that article.
        /// </summary>
        public const string KEY_GO_TO_ARTICLE_ID = "goToarticleId";

        /// <summary>
        /// Prefix joined with a table name or class name from the repository to resolve model types
        /// by reflection, so each resolved class must live in this namespace.
        /// </summary>
        private static readonly string _modelsNamespace = "BRINOFEN.Base.Models";
        /// <summary>
        /// Substring test: any child whose table name contains this text is treated as a folder and
        /// recursed into, rather than instantiated as a page.
        /// </summary>
        private static readonly string _folder = "Folder";

        /// <summary>
        /// All three flags describe the page at Position. HandlePositionChanged and GetUserContent
        /// recompute them whenever the page changes.
        /// </summary>
        private bool _containsArticle = false,
            _articleHasContent, _articleHasNote;
        /// <summary>
        /// Holds the current user's entries for the current article, as filled by GetUserContent.
        /// </summary>
        private List<UserContent> _userContents;
        /// <summary>
        /// True when the current article has at least one user-content entry whose ContentType is
        /// non-null and is not the notes/bookmarks type.
        /// </summary>
        public bool ArticleHasContent
        {
            get { return _articleHasContent; }
            set
            {
                SetProperty(ref _articleHasContent, value);
            }
        }
        /// <summary>
        /// True when at least one user-content entry's ContentType equals the name of
        /// FormType.NotesBookmarks.
        /// </summary>
        public bool ArticleHasNote
        {
            get { return _articleHasNote; }
            set
            {
                SetProperty(ref _articleHasNote, value);
            }
        }
        public List<UserContent> UserContents
        {
            get { return _userContents; }
            set
            {
                SetProperty(ref _userContents, value);
            }
        }

        /// <summary>
        /// Both commands read the page at Position as the article, so they are meant for use while
        /// an article is shown.
        /// </summary>
        public DelegateCommand OpenLearningOptions { get; set; }
        public DelegateCommand OpenNote { get; set; }

        private int _position;
        /// <summary>
        /// Set directly by index events, by node id through SetCarouselPositionByNodeId, and from
        /// the view. The setter itself does no range check against Items.
        /// </summary>
        public int Position
        {
            get => _position;
            set
            {
                SetProperty(ref _position, value);
            }
        }

        /// <summary>
        /// Assigned only from the "nodeId" navigation parameter. ReloadOnRotate sends it so the
        /// folder can be rebuilt.
        /// </summary>
        public string CurrentFolderId { get; set; }

        private bool _hasNavigationBar = true;

        public bool HasNavigationBar
        {
            get => _hasNavigationBar;
            set
            {
                SetProperty(ref _hasNavigationBar, value);
            }
        }

        /// <summary>
        /// Initialised from the device screen height in the constructor.
        /// </summary>
        private double _carouselHeight;

        public double CarouselHeight
        {
            get { return _carouselHeight; }
            set { SetProperty(ref _carouselHeight, value); }
        }


        private double _navBarHeight;

        public double NavBarHeight
        {
            get { return _navBarHeight; }
            set { SetProperty(ref _navBarHeight, value); }
        }

        /// <summary>
        /// Recomputed by SetNavBarColor on every LoadCarousel call.
        /// </summary>
        private Xamarin.Forms.Color _navBarColor;
        public Xamarin.Forms.Color NavBarColor
        {
            get { return _navBarColor; }
            set { SetProperty(ref _navBarColor, value); }
        }

        /// <summary>
        /// Replaced as a whole on each load instead of being edited in place, so a binding sees a
        /// single change per load. Stays null until the first load.
        /// </summary>
        private ObservableCollection<NodeBase> _items;
        public ObservableCollection<NodeBase> Items
        {
            get { return _items; }
            set
            {
                SetProperty(ref _items, value);
            }
        }

        private readonly IEventAggregator _eventAggregator;
        private readonly IFileAccessService _fileAccessService;
        private readonly Models.Interfaces.IDeviceInfo _deviceInfo;
        private readonly IPageDialogService _dialogService;
        private readonly Repository _contentRepository;
        private readonly StringsManager _stringsManager;
        private readonly Services.Interfaces.IAnalytics analytics;
        private readonly Services.Interfaces.INetworkService networkService;
        private readonly UISettings _uiSettings;
        private readonly SharingService _sharingService;
        private readonly IErrorLog _errorLog;

        public bool ContainsArticle
        {
            get { return _containsArticle; }
            set
            {
                SetProperty(ref _containsArticle, value);
            }
        }

        /// <summary>
        /// True only when the current page is an ArticleHtml and the app resource
        /// "SupportArticleNotes" is true. ShowCPD follows the same rule with "SupportArticleCPD".
        /// </summary>
        private bool _showNotes;
        public bool ShowNotes
        {
            get
            {
                return _showNotes;
            }
            set { SetProperty(ref _showNotes, value); }
        }

        private bool _showCPD;
        public bool ShowCPD
        {
            get
            {
                return _showCPD;
            }
            set { SetProperty(ref _showCPD, value); }
        }

        /// <summary>
        /// Toggled by SubscribeContentEvents and UnsubscribeEvents. ReloadOnRotate publishes only
        /// while it is true.
        /// </summary>
        public bool IsMasterCarouselDisplayed { get; set; } = false;

        /// <summary>
        /// Stores the services, sizes the carousel to the screen height, sets the title from the
        /// "AppName" resource, adds the lifetime subscriptions and creates the commands. No
        /// carousel is loaded here, so Items is null until Initialize or an event triggers
        /// LoadCarousel.
        /// </summary>
        public MasterCarouselViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IFileAccessService fileAccessService, IPageDialogService dialogService, Models.Interfaces.IDeviceInfo deviceInfo, Repository contentRepository, StringsManager stringsManager, SharingService sharingService
            , Services.Interfaces.IAnalytics analytics, Services.Interfaces.INetworkService networkService, IErrorLog errorLog) : base(navigationService)
        {
            _eventAggregator = eventAggregator;
            _fileAccessService = fileAccessService;
            _deviceInfo = deviceInfo;
            _contentRepository = contentRepository;
            _stringsManager = stringsManager;
            this.analytics = analytics;
            this.networkService = networkService;
            _dialogService = dialogService;
            _uiSettings = new UISettings();
            _sharingService = sharingService;
            _errorLog = errorLog;

            ToggleMasterIsPresented = new DelegateCommand(DoToggleMasterIsPresented);

            SetCarouselHeight(_deviceInfo.ScreenHeight);

            Title = (string)Application.Current.Resources["AppName"];

            SubscribeEvents();

            Share = new DelegateCommand(DoShare);

            OpenNote = new DelegateCommand(DoOpenNoteAsync);
            OpenLearningOptions = new DelegateCommand(DoOpenLearningOptionsAsync);
        }

        /// <summary>
        /// Tokens from SubscribeContentEvents, kept so UnsubscribeEvents can remove exactly those
        /// subscriptions.
        /// </summary>
        public SubscriptionToken loadExternalPageSubscriptionToken;
        public SubscriptionToken loadReferenceSubscriptionToken;
        public SubscriptionToken menuItemTappedEventToken;
        public SubscriptionToken loadNodeSubscriptionToken;
        public SubscriptionToken openImageGalleryEventToken;
        public SubscriptionToken displayRateThisAppPageEventToken;
#pragma warning disable IDE1006 // Naming Styles
        public DelegateCommand ToggleMasterIsPresented { get; set; }
        public DelegateCommand Share { get; set; }

#pragma warning restore IDE1006 // Naming Styles
#pragma warning disable CR1002 // We need to use the Event Aggregator
        /// <summary>
        /// These subscriptions keep no tokens and are not removed by UnsubscribeEvents, so they
        /// stay active for as long as the event aggregator holds them.
        /// </summary>
        private void SubscribeEvents()
        {
            _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Subscribe(SetCarouselPositionByNodeIndex);
            _eventAggregator.GetEvent<ContentFolderTappedEvent>().Subscribe(LodCarouselItemsNoNavigation);
            _eventAggregator.GetEvent<ReloadCarouselContentEvent>().Subscribe(UpdateCarouselItems);
            _eventAggregator.GetEvent<OpenExternalContentInNativeBrowserEvent>().Subscribe(OpenExternalContentInNativeBrowser);
            _eventAggregator.GetEvent<OpenVideoPlayerPageEvent>().Subscribe(OpenVideoPlayer);
            _eventAggregator.GetEvent<UpdateRootTemplateAfterDownloadFromMenu>().Subscribe(DoUpdateRootTemplate);
            _eventAggregator.GetEvent<ShouldGestureBeEnabledInsideCarousel>().Subscribe(DoShouldGestureBeEnabledInsideCarousel);
        }
#pragma warning restore CR1002 // We need to use the Event Aggregator

        /// <summary>
        /// Pair each call one-to-one with UnsubscribeEvents: every call overwrites the stored
        /// tokens, so earlier subscriptions could no longer be removed through these fields.
        /// </summary>
        public void SubscribeContentEvents()
        {
            IsMasterCarouselDisplayed = true;
            menuItemTappedEventToken = _eventAggregator.GetEvent<MenuItemTappedEvent>().Subscribe(SetPosition);
            loadReferenceSubscriptionToken = _eventAggregator.GetEvent<LoadReferenceEvent>().Subscribe(LoadReferencePopup);
            loadNodeSubscriptionToken = _eventAggregator.GetEvent<GoToNodeInIssueEvent>().Subscribe(GoToNodeInIssue);
            loadExternalPageSubscriptionToken = _eventAggregator.GetEvent<LoadExternalWebContentEvent>().Subscribe(LoadExternalWebContent);
            openImageGalleryEventToken = _eventAggregator.GetEvent<OpenImageGalleryEvent>().Subscribe(OpenImageGallery);
            displayRateThisAppPageEventToken = _eventAggregator.GetEvent<DisplayRateThisAppPageEvent>().Subscribe(DoDisplayRateThisAppPageEvent);
        }

        /// <summary>
        /// After removing its own handlers it publishes UnsubscribeEvents, so other listeners can
        /// drop their content subscriptions at the same time.
        /// </summary>
        public void UnsubscribeEvents()
        {
            IsMasterCarouselDisplayed = false;
            _eventAggregator.GetEvent<MenuItemTappedEvent>().Unsubscribe(menuItemTappedEventToken);
            _eventAggregator.GetEvent<LoadReferenceEvent>().Unsubscribe(loadReferenceSubscriptionToken);
            _eventAggregator.GetEvent<GoToNodeInIssueEvent>().Unsubscribe(loadNodeSubscriptionToken);
            _eventAggregator.GetEvent<LoadExternalWebContentEvent>().Unsubscribe(loadExternalPageSubscriptionToken);
            _eventAggregator.GetEvent<OpenImageGalleryEvent>().Unsubscribe(openImageGalleryEventToken);
            _eventAggregator.GetEvent<DisplayRateThisAppPageEvent>().Unsubscribe(displayRateThisAppPageEventToken);
            _eventAggregator.GetEvent<UnsubscribeEvents>().Publish();
        }

        /// <summary>
        /// Any exception raised while setting the height is caught and ignored, and the previous
        /// height stays in place.
        /// </summary>
        public void SetCarouselHeight(double height)
        {
            try
            {
                CarouselHeight = height;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns early when the current navigation path contains the modal flag, which means a
        /// modal page is on top. Otherwise it publishes the folder id, the title and the index as a
        /// string so a listener can rebuild the carousel. For example, Position 3 is sent as
        /// NodeIdForPosition "3", which is an index, not a node id.
        /// </summary>
        public void ReloadOnRotate()
        {
            var name = _navigationService.GetNavigationUriPath();
            if (_navigationService.GetNavigationUriPath().Contains("useModalNavigation=true"))
                return;

            if (IsMasterCarouselDisplayed)
            {
                var contentNavigationAndPositionMessage = new ContentNavigationAndPositionMessage
                {
                    NodeId = CurrentFolderId,
                    NodeTitle = Title,
                    NodeIdForPosition = Position.ToString()
                };
                _eventAggregator.GetEvent<ContentMenuNavigationAndPositionEvent>().Publish(contentNavigationAndPositionMessage);
            }
        }

        /// <summary>
        /// Asks for confirmation first and opens the link only when the first button is chosen. The
        /// url must be an absolute URI, or the Uri constructor throws.
        /// </summary>
        private async void OpenExternalContentInNativeBrowser(string url)
        {
            var openNativeBrowser = await _dialogService.DisplayAlertAsync("External Content","You are trying to open a pdf in an external browser", "OK", "Cancel");
            if (openNativeBrowser)
            {
                Device.OpenUri(new System.Uri(url));
            }
        }

        /// <summary>
        /// Async void, so exceptions from parameter handling are caught here and posted to the
        /// error log instead of reaching the caller. Title and folder id are read first, then the
        /// article jump, then the nodeId load. When both the article key and nodeId are present,
        /// both branches run and each LoadCarousel call replaces Items.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                if (parameters != null && parameters.ContainsKey("nodeId"))
                {
                    CurrentFolderId = (string)parameters["nodeId"];
                }

                if (parameters != null && parameters.ContainsKey("nodeTitle"))
                {
                    Title = (string)parameters["nodeTitle"];
                }

                if (parameters != null && parameters.ContainsKey(KEY_GO_TO_ARTICLE_ID))
                {
                    string articleId = (string)parameters[KEY_GO_TO_ARTICLE_ID];
                    // An empty result means the article has no parent folder, and the whole jump
                    // is skipped.
                    string parentFolderId = GetMasterParentFolder(articleId);
                    if (!string.IsNullOrEmpty(parentFolderId))
                    {
                        // Sets the note and content flags for the target article before the
                        // carousel is built.
                        GetUserContent(articleId);
                        LoadCarousel(parentFolderId, articleId);

                        var categoryName = _contentRepository.GetParentFolderNameForNodeId(parentFolderId);
                        if (!string.IsNullOrWhiteSpace(categoryName))
                        {
                            Title = categoryName;
                        }

                        // Publishes the master folder id so the menu highlights the folder now
                        // loaded.
                        _eventAggregator.GetEvent<SyncSelectedMenuItemToCarouselPosEvent>().Publish(parentFolderId);
                    }
                }

                // Loads the folder and then positions on positionNodeId. If that id is not among
                // the pages, SetCarouselPositionByNodeId treats it as a folder.
                if (parameters != null && parameters.ContainsKey("nodeId") && parameters.ContainsKey("positionNodeId"))
                {
                    LoadCarousel((string)parameters["nodeId"], (string)parameters["positionNodeId"]);
                }
                else if (parameters != null && parameters.ContainsKey("nodeId"))
                {
                    // With a blank nodeId, the group name is passed as the node identifier and
                    // isGroup is set, so only the group widget layout is built; the child
                    // collection step then receives the group name.
                    if (string.IsNullOrWhiteSpace((string)parameters["nodeId"]) && parameters.ContainsKey("nodeGroupName") && parameters.ContainsKey("nodeGroupName"))
                    {
                        LoadCarousel((string)parameters["nodeGroupName"], string.Empty, true);
                    }
                    else
                    {
                        LoadCarousel((string)parameters["nodeId"]);
                    }
                }
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Pages are added in this order: widget page at index 0 when a layout exists, then child
        /// pages, then the back cover. Example: a folder with a layout, three articles and the
        /// back-cover resource on gives five items, with the first article at index 1. Callers do
        /// not await this method, so any title they set right after the call is applied before
        /// Items changes.
        /// </summary>
        private async void LoadCarousel(string nodeId, string nodeIdForPosition = "", bool isGroup = false)
        {
            var carouselItems = new ObservableCollection<NodeBase>();

            bool isRoot = false;
            // nodeId must not be null, since it is lowercased before the comparison. The root
            // check is case-insensitive.
            if (nodeId.ToLower() == MXConstants.ROOT_NODE)
            {
                isRoot = true;
            }

            // Groups always use the layout id "group1". Folders look their layout up by the
            // lowercased folder id.
            var widgetLayoutId = string.Empty;
            if (isGroup)
            {
                widgetLayoutId = "group1";// in this case nodeId is actually the group name
            }
            else
            {
                widgetLayoutId = _contentRepository.GetWidgetLayoutIdByFolderId(nodeId.ToLower());
            }

            // A failure while building widgets is logged and the carousel continues without the
            // widget page.
            if (!string.IsNullOrWhiteSpace(widgetLayoutId))
            {
                try
                {
                    var widgetBase = BuildWidgetsLayout(widgetLayoutId, nodeId, isGroup);
                    carouselItems.Add(widgetBase);
                }
                catch (Exception ex)
                {
                    await _errorLog.PostErrorMessage(_contentRepository, "There was a problem building widgets layout: " + ex.Message, ex.StackTrace);
                }                
            }

            // The root shows only its widget page: no child pages, no back cover and no open_issue
            // analytics.
            if (!isRoot)
            {
                try
                {
                    // Pages added before a failure stay in the list, because the collection is
                    // filled in place.
                    await CollectChildNodesGeneric(nodeId, carouselItems);
                }
                catch (Exception ex)
                {
                    await _errorLog.PostErrorMessage(_contentRepository, "There was a problem collecting the folder's pages: " + ex.Message, ex.StackTrace);
                }

                // The resource must exist and be a bool, or the cast throws.
                if ((bool)Application.Current.Resources["addLastPageWidget"])
                {
                    // A back cover is added only when the folder has a parent. Its Id is the
                    // folder id, not a page id.
                    var parentNode = _contentRepository.GetParentFolderForNodeId(nodeId);
                    if (parentNode != null)
                    {
                        var backCover = new BackCover(_navigationService, _contentRepository, _eventAggregator, _deviceInfo);
                        backCover.Id = nodeId;
                        carouselItems.Add(backCover);
                    }
                }

                // it send event to analytics what issue is opened
                PushEvent(_contentRepository.GetFolderName(nodeId)?.Name);
            }

            // Color and items are assigned only after every await. Positioning comes last because
            // SetCarouselPositionByNodeId searches the new Items.
            NavBarColor = SetNavBarColor(nodeId);
            Items = carouselItems;

            // set carousel position by the given node
            if (!string.IsNullOrWhiteSpace(nodeIdForPosition))
            {
                SetCarouselPositionByNodeId(nodeIdForPosition);
            }
        }

        /// <summary>
        /// Chooses the order from the first child: if it is not a folder, all children are sorted
        /// newest first; otherwise the repository order is kept. Subfolders are expanded
        /// depth-first where they appear.
        /// </summary>
        private async Task CollectChildNodes(string nodeId, ObservableCollection<NodeBase> carouselItems)
        {
            var childNodes = await _contentRepository.GetChildStructureNodesAsync(nodeId);
            if (childNodes == null || childNodes.Count == 0)
            {
                return;
            }

            // An empty list is allocated here and then replaced in both branches.
            var restructuredList = new List<Structure>();
            if (!_contentRepository.IsFolder(childNodes.FirstOrDefault().Id))
            {
                restructuredList = childNodes.OrderByDescending(x => x.NodePublishedDateTime).ToList();
            }
            else
            {
                restructuredList = childNodes;
            }

            foreach (var node in restructuredList)
            {
                var tableName = node.TableName;
                if (tableName.Contains(_folder))
                {
                    await CollectChildNodes(node.NodeId, carouselItems);
                }
                else
                {
                    // The type is resolved by name from the models namespace plus the table name,
                    // so table "ArticleHtml" becomes BRINOFEN.Base.Models.ArticleHtml. The class
                    // must have a constructor taking (string, IEventAggregator,
                    // IFileAccessService). If no such type is found, Type.GetType returns null and
                    // CreateInstance throws.
                    var item = (NodeBase)Activator.CreateInstance(Type.GetType(_modelsNamespace + "." + tableName), node.NodeId, _eventAggregator, _fileAccessService);
                    carouselItems.Add(item);
                }
            }
        }

        // this is the generic approach for all the templates
        private async Task CollectChildNodesGeneric(string nodeId, ObservableCollection<NodeBase> carouselItems)
        {
            // The order follows the parent folder's publishing type. Tag-based and feed-based
            // folders list newest first: A published in January and B in March come out as B, A.
            // Other types keep the repository order, and each subfolder applies its own type to
            // its children.
            var childNodes = await GetChildNodesWithIdAndTypeAsync(nodeId);
            if (childNodes == null || childNodes.Count == 0)
            {
                return;
            }

            var restructuredList = new List<Structure>();

            var parentPublishingType = await _contentRepository.GetFolderPublishingType(nodeId);
            if (parentPublishingType == ContentPublishingType.TagBased || parentPublishingType == ContentPublishingType.FeedBased)
            {
                restructuredList = childNodes.OrderByDescending(x => x.NodePublishedDateTime).ToList();
            }
            else
            {
                restructuredList = childNodes;
            }

            foreach (var node in restructuredList)
            {
                var tableName = node.TableName;
                // Depth-first flattening: children [A, Sub(X, Y), B] give pages A, X, Y, B.
                // Folders never become pages themselves.
                if (tableName.Contains(_folder))
                {
                    await CollectChildNodesGeneric(node.NodeId, carouselItems);
                }
                else
                {
                    // Same reflection rule as CollectChildNodes: the model type needs a (string,
                    // IEventAggregator, IFileAccessService) constructor.
                    var item = (NodeBase)Activator.CreateInstance(Type.GetType(_modelsNamespace + "." + tableName), node.NodeId, _eventAggregator, _fileAccessService);
                    carouselItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Two steps: first the ids and table names, then one lookup per child for its name and
        /// published date, copied onto that child. A folder with n children costs n+1 repository
        /// calls.
        /// </summary>
        private async Task<List<Structure>> GetChildNodesWithIdAndTypeAsync(string nodeId)
        {
            var childNodesWithIdAndTable = await _contentRepository.GetChildrenNodeIdAndTableNameAsync(nodeId);
            foreach (var child in childNodesWithIdAndTable)
            {
                var structure = _contentRepository.GetNodeNameAndPublishedDateByIdAndTableName(child.NodeId, child.TableName);
                child.NodeName = structure.NodeName;
                child.NodePublishedDate = structure.NodePublishedDate;
            }

            return childNodesWithIdAndTable;
        }

        /// <summary>
        /// Opens the master menu, then publishes the current index so listeners can decide whether
        /// swiping stays enabled.
        /// </summary>
        private void DoToggleMasterIsPresented()
        {
            _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(true);
            var hideSwipePositionMessage = new CarouselPositionMessage() { CarouselPosition = Position };
            _eventAggregator.GetEvent<ToggleIsGestureEnabledEvent>().Publish(hideSwipePositionMessage);
        }

        /// <summary>
        /// Rebuilds the carousel of the current page's master folder and keeps that page selected,
        /// or falls back to the root when there is no master parent.
        /// </summary>
        private async void UpdateCarouselItems(bool isCalledFromContentUpdate = false)
        {
            if (Items == null)
            {
                return;
            }

            // When triggered by a content update, only carousels with at most one page are
            // rebuilt, such as a root carousel showing just its widget page.
            if (isCalledFromContentUpdate && Items.Count > 1)
            {
                return;
            }

            if (Items != null && Items.Count > 0)
            {
                var currentNode = Items.GetItem(Position);
                var parentFolder = await _contentRepository.GetParentMasterFolderForNodeIdAsync(((NodeBase)currentNode).Id);
                if (parentFolder != null)
                {
                    LoadCarousel(parentFolder.Id, ((NodeBase)currentNode).Id);
                }
                else
                {
                    //reset to root
                    LoadCarousel(MXConstants.ROOT_NODE);
                }
            }
        }

        /// <summary>
        /// Called with the new index each time the page changes. The gesture message is published
        /// first, so it goes out even when Items is empty.
        /// </summary>
        public void HandlePositionChanged(int position)
        {
            var hideSwipePositionMessage = new CarouselPositionMessage() { CarouselPosition = position };
            _eventAggregator.GetEvent<ToggleIsGestureEnabledEvent>().Publish(hideSwipePositionMessage);

            if (Items == null || Items.Count == 0)
            {
                return;
            }

            var loadedItemInstance = (NodeBase)Items.GetItem(position);
            if (loadedItemInstance == null)
            {
                return;
            }

            // An exact type comparison, so subclasses of ArticleHtml do not count as articles.
            ContainsArticle = loadedItemInstance.GetType() == typeof(ArticleHtml);
            ShowNotes = ContainsArticle && (bool)Application.Current.Resources["SupportArticleNotes"];
            ShowCPD = ContainsArticle && (bool)Application.Current.Resources["SupportArticleCPD"];

            string id = loadedItemInstance.Id;
            if (ContainsArticle)
            {
                // Async void and not awaited, so the login page may open after the rest of this
                // method has run.
                HandleAuthenticationRequiredEvent(loadedItemInstance.IsFreeContent);

                // Both flags are reset because GetUserContent only ever sets them to true when
                // entries exist, which would otherwise carry over values from the previous
                // article.
                ArticleHasContent = false;
                ArticleHasNote = false;
               
                // the article title is sent to analytics
                var articleTitle = _contentRepository.GetTitleForArticleHtml(id);
                PushEvent(ContainsArticle, articleTitle);

                GetUserContent(id);
            }  
            
            // The title changes only when the category name is non-blank; otherwise the previous
            // title stays.
            var categoryName = _contentRepository.GetParentFolderNameForNodeId(loadedItemInstance.Id);
            
            if (!string.IsNullOrWhiteSpace(categoryName))
            {
                Title = categoryName;
            }

            _eventAggregator.GetEvent<SyncSelectedMenuItemToCarouselPosEvent>().Publish(loadedItemInstance.Id);
        }

        /// <summary>
        /// The title is set before the root load finishes, since LoadCarousel is not awaited.
        /// MenuResetEvent is published with false.
        /// </summary>
        public async void GoToRoot()
        {
            LoadCarousel(MXConstants.ROOT_NODE);
            Title = (string)Application.Current.Resources["AppName"];
            _eventAggregator.GetEvent<MenuResetEvent>().Publish(false);
        }

        /// <summary>
        /// Returns an empty string when Items is null or no NodeBase is found at Position.
        /// </summary>
        public string GetCurrentNodeId()
        {
            var nodeBase = Items?.GetItem(Position) as NodeBase;
            if (nodeBase != null)
            {
                return nodeBase.Id;
            }
            else
            {
                return string.Empty;
            }

        }

        private async void DoDisplayRateThisAppPageEvent()
        {
            await _navigationService.NavigateAsync("RateAppPopupPage");
        }

        /// <summary>
        /// Re-publishes the gesture state for the current index whenever it is requested.
        /// </summary>
        private void DoShouldGestureBeEnabledInsideCarousel()
        {
            var hideSwipePositionMessage = new CarouselPositionMessage() { CarouselPosition = Position };
            _eventAggregator.GetEvent<ToggleIsGestureEnabledEvent>().Publish(hideSwipePositionMessage);
        }

        /// <summary>
        /// Rebuilds the root only when the carousel holds exactly one page, as a root carousel with
        /// its widget page does.
        /// </summary>
        private void DoUpdateRootTemplate()
        {
            if (Items.Count == 1)
            {
                LoadCarousel(MXConstants.ROOT_NODE);
            }
        }

        /// <summary>
        /// Shares the current page's title and web link. The share analytics event is sent only
        /// when that lookup returns a value.
        /// </summary>
        private async void DoShare()
        {
            var currentItem = (NodeBase)Items.GetItem(Position);
            if (currentItem == null)
            {
                return;
            }

            var loadedItemInstance = await _contentRepository.GetArticleTitleAndShareLinkAsync(currentItem.Id);

            if (loadedItemInstance != null)
            {
                await _sharingService.Share(loadedItemInstance.Name, loadedItemInstance.WebLink);

                PushShareEvent(loadedItemInstance.Name);
            }
        }

        /// <summary>
        /// Does nothing while the application property IsSearchResultDisplayPageOpen is true. The
        /// link is escaped so characters such as &amp; or = inside it cannot split the parameter
        /// string.
        /// </summary>
        private async void OpenVideoPlayer(string videoLink)
        {
            if (Application.Current.Properties.ContainsKey("IsSearchResultDisplayPageOpen")
                && (bool)Application.Current.Properties["IsSearchResultDisplayPageOpen"])
                return;

            var parameters = new NavigationParameters($"videoLink={Uri.EscapeDataString(videoLink)}");
            await _navigationService.NavigateAsync("VideoPlayerPage", parameters);
        }

        /// <summary>
        /// Same search-page guard as OpenVideoPlayer. The article and image ids are inserted into
        /// the query string as they are.
        /// </summary>
        private async void OpenImageGallery(ImageGalleryArticleAndSelectedImageIdsMessage message)
        {
            if (Application.Current.Properties.ContainsKey("IsSearchResultDisplayPageOpen")
                && (bool)Application.Current.Properties["IsSearchResultDisplayPageOpen"])
                return;

            var parameters = new NavigationParameters($"articleId={message.ArticleId}&imageId={message.SelectedImageId}");
            await _navigationService.NavigateAsync("GalleryPage", parameters);
        }

        /// <summary>
        /// Opens the reference as an unanimated modal page and, unlike the other openers, has no
        /// search-page guard.
        /// </summary>
        private async void LoadReferencePopup(LoadReferenceMessage referenceMessage)
        {
            var parameters = new NavigationParameters($"articleId={referenceMessage.ArticleId}&referenceId={referenceMessage.ReferenceId}");
            await _navigationService.NavigateAsync("ViewReferencePopupPage", parameters, useModalNavigation: true, animated: false);
        }

        /// <summary>
        /// The navigation task is not awaited, so this handler returns before navigation completes.
        /// </summary>
        private void LoadExternalWebContent(string externalContentUrl)
        {
            if (Application.Current.Properties.ContainsKey("IsSearchResultDisplayPageOpen")
                && (bool)Application.Current.Properties["IsSearchResultDisplayPageOpen"])
                return;

            var parameters = new NavigationParameters($"url={Uri.EscapeDataString(externalContentUrl)}");
            _navigationService.NavigateAsync("ExternalWebContentPage", parameters);
        }

        /// <summary>
        /// Loads the node's parent folder and positions on the node. The node must have a parent
        /// folder, because its Id is read directly.
        /// </summary>
        private void GoToNodeInIssue(string nodeId)
        {
            var parentFolder = _contentRepository.GetParentFolderForNodeId(nodeId);
            LoadCarousel(parentFolder.Id, nodeId);
        }

        /// <summary>
        /// A menu tap positions on the tapped node, or on the first child of a tapped folder,
        /// through SetCarouselPositionByNodeId.
        /// </summary>
        private async void SetPosition(ItemTappedMessage message)
        {
            SetCarouselPositionByNodeId(message.NodeId);
        }

        /// <summary>
        /// Swaps the carousel contents without page navigation. No position id is passed, so
        /// LoadCarousel leaves the title set here untouched.
        /// </summary>
        private void LodCarouselItemsNoNavigation(ContentNavigationMessage message)
        {
            LoadCarousel(message.NodeId);
            Title = message.NodeTitle;
        }

        /// <summary>
        /// False when no NodeBase is found at Position; otherwise an exact-type ArticleHtml check.
        /// </summary>
        public bool IsCurrentNodeArticle()
        {
            var currentItem = (NodeBase)Items.GetItem(Position);
            if (currentItem == null)
            {
                return false;
            }

            return currentItem.GetType() == typeof(ArticleHtml);
        }

        /// <summary>
        /// Climbs at most two levels. Example: article, then a non-master subfolder, then its
        /// parent, whose id is returned. When the direct parent is a master folder, its own id is
        /// returned, and an empty string means no parent.
        /// </summary>
        private string GetMasterParentFolder(string articleId)
        {
            Folder parentFolder = _contentRepository.GetParentFolderForNodeId(articleId);
            if (parentFolder == null)
                return string.Empty;

            if (!parentFolder.IsMasterFolder)
                return _contentRepository.GetParentFolderForNodeId(parentFolder.Id).Id;
            else
                return parentFolder.Id;
        }

        /// <summary>
        /// Takes the index as given, with no bounds check against Items.
        /// </summary>
        private void SetCarouselPositionByNodeIndex(int nodeIndex)
        {
            Position = nodeIndex;
        }

        /// <summary>
        /// Looks for the node among the pages first. If found, it moves there and sets the title to
        /// the parent folder name; otherwise it treats the id as a folder. Example: Items [widget,
        /// A, B, C] and a folder whose first child is B gives Position 2 and the folder's name as
        /// title.
        /// </summary>
        private void SetCarouselPositionByNodeId(string nodeId)
        {
            var itemIndex = Items.ToList().FindIndex(i => i.Id == nodeId);
            if (itemIndex > -1)
            {
                Position = itemIndex;
                var categoryName = _contentRepository.GetParentFolderNameForNodeId(nodeId);
                Title = categoryName;
            }
            else
            {
                var firstChildId = _contentRepository.GetFirstChild(nodeId);                
                var firstChildIndex = Items.ToList().FindIndex(i => i.Id == firstChildId);
                if (firstChildIndex > -1)
                {
                    Position = firstChildIndex;                    
                }
                var folder = _contentRepository.GetFolder(nodeId);
                if (folder != null)
                {
                    Title = folder.Name;
                }
            }
        }

        /// <summary>
        /// A single "appBarColor" is used unless "NavBarHasDifferentColors" is true. Then, when
        /// "HasMultiplePublications" is also true and a parent exists, the color is keyed by the
        /// parent folder id; otherwise by the node id itself.
        /// </summary>
        private Xamarin.Forms.Color SetNavBarColor(string nodeId)
        {
            var hasMultiplePublications = (bool)Application.Current.Resources["NavBarHasDifferentColors"];
            if (!hasMultiplePublications)
            {
                return (Xamarin.Forms.Color)Application.Current.Resources["appBarColor"];
            }
            else
            {
                var parentFolder = _contentRepository.GetParentFolderForNodeId(nodeId);
                if ((bool)Application.Current.Resources["HasMultiplePublications"] && parentFolder != null)
                {
                    nodeId = parentFolder.Id;
                }
            }

            return MXGlobalInfo.GetInstance().GetColorForNodeId(nodeId);
        }

        /// <summary>
        /// Resets to the first page, then positions on the given node when one is supplied.
        /// </summary>
        private void ReloadCarouselItems(string nodeIdForPosition)
        {
            Items = Items;
            Position = 0;
            if (!string.IsNullOrWhiteSpace(nodeIdForPosition))
            {
                SetCarouselPositionByNodeId(nodeIdForPosition);
            }
        }

        /// <summary>
        /// Each widget class is created by name with a six-argument constructor, configured, and
        /// asked for its view through LoadSelf. A failing LoadSelf is logged and that widget
        /// omitted. The container class, built with (List&lt;View&gt;, Repository), wraps all views
        /// into one carousel page. Type-resolution errors propagate to LoadCarousel, which logs
        /// them.
        /// </summary>
        private NodeBase BuildWidgetsLayout(string widgetLayoutId, string nodeIdentifier, bool isGroup)  //nodeIdentifier = nodeId(for subfolder spec) OR group name(for group widget)
        {
            var widgets = _contentRepository.GetWidgetsForLayout(widgetLayoutId);

            var innerViews = new List<View>();
            foreach (var widget in widgets)
            {
                var modelInstance = (WidgetBase)Activator.CreateInstance(Type.GetType(_modelsNamespace + "." + widget.ClassName), _eventAggregator, _contentRepository, _stringsManager, _navigationService, _dialogService,_errorLog);
                modelInstance.Id = widget.Id;
                modelInstance.ParentNodeId = nodeIdentifier;
                modelInstance.IsGroup = isGroup;
                try
                {
                    innerViews.Add(modelInstance.LoadSelf());
                }
                catch (Exception ex)
                {
                    // Not awaited: the error post runs in the background while the loop continues
                    // with the next widget.
                    _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                }
            }

            var widgetContainer = _contentRepository.GetWidgetsContainerForLayout(widgetLayoutId);

            // The container page takes the container's Id, not a folder id, which is why position
            // searches by folder id do not match it.
            var widgetBase = (NodeBase)Activator.CreateInstance(Type.GetType(_modelsNamespace + "." + widgetContainer.ClassName), innerViews, _contentRepository);
            widgetBase.Id = widgetContainer.Id;

            return widgetBase;
        }

        /// <summary>
        /// Loads the entries for this article and the current user. In the non-empty case the flags
        /// are only ever set to true, so callers reset them first. Entries with a null ContentType
        /// set neither flag. Example: one notes entry plus one entry of any other type sets both
        /// flags.
        /// </summary>
        private void GetUserContent(string articleId)
        {
            UserContents = _contentRepository.GetUserContentForArticleId(articleId, _contentRepository.GetCurrentUserId());


            if (UserContents != null && UserContents.Count > 0)
            {
                foreach (var item in UserContents)
                {
                    // is notes
                    if (item.ContentType == FormType.NotesBookmarks.ToString())
                    {
                        ArticleHasNote = true;
                    }
                    else if (item.ContentType != null)
                    {
                        ArticleHasContent = true;
                    }
                }

            }
            else
            {
                ArticleHasNote = false;
                ArticleHasContent = false;
            }
        }

        /// <summary>
        /// Uses the page at Position as the article; ElementAt throws if Position is outside Items.
        /// Navigation errors are logged.
        /// </summary>
        private async void DoOpenLearningOptionsAsync()
        {
            var articleId = Items.ElementAt(Position).Id;

            var parameters = new NavigationParameters
            {
                { " key_article_id", articleId},
                { "key_is_from_article", true}
            };

            try
            {
                await _navigationService.NavigateAsync("CpdOptionsPage", parameters);
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// The application property IsFormPageOpen blocks a second form from opening on repeated
        /// taps. It is set before navigating, and this method clears it only on the blank-id path.
        /// </summary>
        private async void DoOpenNoteAsync()
        {
            if (Application.Current.Properties.ContainsKey("IsFormPageOpen") && (bool)Application.Current.Properties["IsFormPageOpen"])
                return;

            Application.Current.Properties["IsFormPageOpen"] = true;

            var articleId = Items.ElementAt(Position).Id;
            if (string.IsNullOrWhiteSpace(articleId))
            {
                Application.Current.Properties["IsFormPageOpen"] = false;
                await _dialogService.DisplayAlertAsync("Bookmark problem", "There was a problem adding a bookmark, please try again.", "OK");
                return;
            }

            var parameters = new NavigationParameters
            {
                { " key_article_id", articleId},
                { "key_is_from_article", true}
            };

            parameters.Add("key_form_type", FormType.NotesBookmarks);
            try
            {
                await _navigationService.NavigateAsync("GenericFormPage", parameters);
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Opens the login page when the content is not free and the current user is not authorized.
        /// </summary>
        /// <param name="isFreeContent"></param>
        private async void HandleAuthenticationRequiredEvent(bool isFreeContent)
        {
            // Authorized users and free content never trigger navigation. The IsLoginPageOpen
            // property is set before navigating so that later page changes do not stack further
            // login pages.
            AppUser currentUser = await _contentRepository.GetIsAuthorizedCurrentUserAsync();
            if (currentUser == null || !currentUser.IsAuthorized)
            {
                if (!isFreeContent)
                {
                    if (Application.Current.Properties.ContainsKey("IsLoginPageOpen") && (bool)Application.Current.Properties["IsLoginPageOpen"])
                        return;

                    Application.Current.Properties["IsLoginPageOpen"] = true;
                    await _navigationService.NavigateAsync("LoginPage");
                }
            }
        }
        /// <summary>
        /// This method checks the user status from the api
        /// </summary>
        private async void CheckCurrnentUserStatus()
        {
            // Nothing happens without a stored user. When the returned permissions contain
            // "Invalid", the stored user is marked unauthorized and saved.
            AppUser currentUser = _contentRepository.GetCurrentUser();
            if (currentUser != null)
            {
                AuthService authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService,_errorLog);
                var userStatus = await authService.CheckUserStatus(currentUser.Id, currentUser.UserToken);
                if (userStatus != null && userStatus.Permissions.Contains("Invalid"))
                {
                    currentUser.IsAuthorized = false;
                    _contentRepository.SaveUserInfo(currentUser);
                }
            }
        }

        #region Analytics

        /// <summary>
        /// Key "open_article" or "open_template" depending on isArticle. Every analytics event here
        /// carries the current user id under "user_authentication_id".
        /// </summary>
        private void PushEvent(bool isArticle, string contentName)
        {
            var newEvent = new Models.Analytic.AnalyticsEvent();
            newEvent.Key = isArticle ? "open_article" : "open_template";
            newEvent.Value = contentName;
            newEvent.UserInfoKey = "user_authentication_id";
            newEvent.UserInfoValue = _contentRepository.GetCurrentUserId();

            analytics.PushEvent(newEvent);
        }

        /// <summary>
        /// The issue name can be null, because LoadCarousel passes the folder name through a
        /// null-conditional access.
        /// </summary>
        private void PushEvent(string issueName)
        {
            var newEvent = new Models.Analytic.AnalyticsEvent();
            newEvent.Key = "open_issue";
            newEvent.Value = issueName;
            newEvent.UserInfoKey = "user_authentication_id";
            newEvent.UserInfoValue = _contentRepository.GetCurrentUserId();

            analytics.PushEvent(newEvent);
        }

        /// <summary>
        /// Sent only after a share call has completed in DoShare.
        /// </summary>
        private void PushShareEvent(string articleTitle)
        {
            var newEvent = new Models.Analytic.AnalyticsEvent();
            newEvent.Key = "share";
            newEvent.Value = articleTitle;
            newEvent.UserInfoKey = "user_authentication_id";
            newEvent.UserInfoValue = _contentRepository.GetCurrentUserId();

            analytics.PushEvent(newEvent);
        }

        #endregion

        /// <summary>
        /// Two checks in order, with a fresh AuthService per call. Failing authentication opens the
        /// login page; failing authorization shows an alert. Both return false, and true is
        /// returned only when both checks pass.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            AuthService authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService,_errorLog);
            
            if (!await authService.IsUserAuthenticatedToViewContent(nodeId))
            {
                await _navigationService.NavigateAsync("LoginPage");
                return false;
            }
            else
            {
                if (!await authService.IsUserAuthorizedToViewContent(nodeId))
                {
                    await _dialogService.DisplayAlertAsync("Not authorized", "You don't have permission to see this content", "OK");
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
