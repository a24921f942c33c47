/*
 * Drives the app's side menu. It builds a list of expandable headers from the content repository:
 * one per root publication in root mode, or one per child of a chosen folder in folder-content
 * mode. A header's rows are fetched only when it is opened. Taps are routed by item type into
 * Prism events that move the carousel, close the master pane or navigate pages, and carousel
 * events flow back to keep the menu's level and selection in step. Downloads share flags and a
 * queue in Application.Current.Properties, and many branches switch on boolean flags read from
 * Application.Current.Resources.
 */
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Models.Enums;
using BRINOFEN.Base.Models.Menu;
using BRINOFEN.Base.Models.Structure;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.ViewModels.Menu;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    /// <summary>
    /// Bindable state is set through the base class's SetProperty so the menu view is told of each
    /// change. MenuMode records which of the two menu levels Categories currently shows.
    /// </summary>
    public class MenuPageViewModel : BaseViewModel, INotifyPropertyChanged, IAuthorizableContent
    {
        #region Private Vars
        /// <summary>
        /// Source for all folder, structure and user lookups; it is also passed to _errorLog with
        /// every caught exception.
        /// </summary>
        private readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPageDialogService _dialogService;
        private readonly StringsManager _stringsManager;
        private readonly ContentManager _contentManager;
        /// <summary>
        /// Handed to each ContentManager built for a download tap.
        /// </summary>
        private readonly IAnalytics _analytics;
        private readonly IErrorLog _errorLog;

        /// <summary>
        /// Set to RootNodeId whenever a folder level is shown.
        /// </summary>
        private string _prevParentId = string.Empty;
        private string _selectedCategory;
        private string _categoryIcon;
        /// <summary>
        /// Each grouping pairs a header, whose Selected flag means "open", with its child rows. The
        /// rows stay empty until the header is opened and are cleared when it closes.
        /// </summary>
        private ObservableCollection<Grouping<SelectCategoryViewModel, ExpandableMenuItem>> _categories;
        private ExpandableMenuItem _selectedMenuItem;
        private bool _canGoBack;
        private string _folderTitle;
        private string _currentPublicationTitle;
        /// <summary>
        /// Fed by CurrentDownloadProgressEvent, which the download code also publishes with 0 to
        /// reset it between downloads.
        /// </summary>
        private double _downloadProgress;
        /// <summary>
        /// Stays white until TryLoadMenuItems picks a colour through SetNavBarColor.
        /// </summary>
        private Color _publicationColor = Color.White;
        #endregion

        #region Public Props
        /// <summary>
        /// DoItemClicked compares header ids with this to spot the root entry, and a folder level
        /// records it as PrevParentId.
        /// </summary>
        public string RootNodeId { get; set; }
        /// <summary>
        /// When true, root level shows one header per root node, and DoChildItemClicked sends every
        /// non-proxy row through DoChildItemSelected.
        /// </summary>
        public bool GroupRootLevelItems { get; set; }
        /// <summary>
        /// Set from the carousel position; DoExpandClicked marks the row with this id once a header
        /// has been opened.
        /// </summary>
        public string SelectedArticleId { get; set; }
        /// <summary>
        /// Field initialisers run before the constructor body, so these resource keys must already
        /// be loaded when the view model is created.
        /// </summary>
        public readonly string ArrowUpLocation = (string)Application.Current.Resources["MenuIconExpandedName"];
        public readonly string DownArrowLocation = (string)Application.Current.Resources["MenuIconNotExpandedName"];
        public string SelectedCategory
        {
            get { return _selectedCategory; }
            set { SetProperty(ref _selectedCategory, value); }
        }
        public string CategoryIcon
        {
            get { return _categoryIcon; }
            set { SetProperty(ref _categoryIcon, value); }
        }
        public ObservableCollection<Grouping<SelectCategoryViewModel, ExpandableMenuItem>> Categories
        {
            get { return _categories; }
            set { SetProperty(ref _categories, value); }
        }
        /// <summary>
        /// Clears the outgoing item's flag before the field changes and sets the incoming one's
        /// after, so moving the selection leaves no stale highlight; assigning null just clears the
        /// old row.
        /// </summary>
        public ExpandableMenuItem SelectedMenuItem
        {
            get { return _selectedMenuItem; }
            set
            {
                if (_selectedMenuItem != null)
                    _selectedMenuItem.Selected = false;
                SetProperty(ref _selectedMenuItem, value);
                if (_selectedMenuItem != null)
                    _selectedMenuItem.Selected = true;
            }
        }
        public bool CanGoBack
        {
            get { return _canGoBack; }
            set { SetProperty(ref _canGoBack, value); }
        }
        public string PrevParentId
        {
            get { return _prevParentId; }
            set { SetProperty(ref _prevParentId, value); }
        }
        public string FolderTitle
        {
            get { return _folderTitle; }
            set { SetProperty(ref _folderTitle, value); }
        }
        public string CurrentPublicationTitle
        {
            get
            {
                return _currentPublicationTitle;
            }
            set { SetProperty(ref _currentPublicationTitle, value); }
        }
        public double DownloadProgress
        {
            get { return _downloadProgress; }
            set { SetProperty(ref _downloadProgress, value); }
        }

        private MenuMode _menuMode;
        /// <summary>
        /// Root or FolderContent. It is also copied into Application.Current.Properties["MenuMode"]
        /// on each level change, and ResetMenu skips content-update resets unless it is Root.
        /// </summary>
        public MenuMode MenuMode
        {
            get { return _menuMode; }
            set { SetProperty(ref _menuMode, value); }
        }
        public Color PublicationColor
        {
            get
            {
                return _publicationColor;
            }
            set { SetProperty(ref _publicationColor, value); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Header commands receive the whole grouping and row commands a single row.
        /// HandleMenuItemSelected also runs ItemClicked and ChildItemSelected from list selection.
        /// </summary>
        public DelegateCommand<Grouping<SelectCategoryViewModel, ExpandableMenuItem>> ExpandClicked { get; set; }
        public DelegateCommand<Grouping<SelectCategoryViewModel, ExpandableMenuItem>> ItemClicked { get; set; }
        public DelegateCommand<ExpandableMenuItem> DownloadClicked { get; set; }
        public DelegateCommand<ExpandableMenuItem> ChildItemSelected { get; set; }
        public DelegateCommand<string> BackClicked { get; set; }
        public DelegateCommand<string> GoToTemplate { get; set; }
        public DelegateCommand<string> GoToRootClicked { get; set; }
        public DelegateCommand<ExpandableMenuItem> ChildItemClick { get; set; }
        public DelegateCommand OpenHelpPage { get; set; }
        public DelegateCommand OpenSearchPage { get; set; }
        public DelegateCommand OpenSettingsPage { get; set; }
        /// <summary>
        /// Takes the name of the page to open once the login check passes.
        /// </summary>
        public DelegateCommand<string> OpenAuxiliaryPageAuthenticated { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The root load is started before commands and subscriptions exist and is not awaited,
        /// because LoadRootMenuItems is async void.
        /// </summary>
        public MenuPageViewModel(INavigationService navigationService, Repository contentRepository, IEventAggregator eventAggregator, IPageDialogService dialogService,
            StringsManager stringsManager, ContentManager contentManager, IAnalytics analytics, IErrorLog errorLog) : base(navigationService)
        {
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _stringsManager = stringsManager;
            _contentManager = contentManager;
            _analytics = analytics;
            _errorLog = errorLog;

            Title = "Menu";
            RootNodeId = MXConstants.ROOT_NODE;
            // The resource must exist and hold a bool, or the cast throws and the view model
            // cannot be built.
            GroupRootLevelItems = (bool)Application.Current.Resources["GroupRootLevelItems"];

            CategoryIcon = DownArrowLocation;
            LoadRootMenuItems();
            InstantiateCommands();
            SubscribeEvents();
        }
        /// <summary>
        /// Subscribing with only an action uses Prism's defaults: handlers run on the publishing
        /// thread and are held by weak reference.
        /// </summary>
        private void SubscribeEvents()
        {
            // The carousel's navigation reloads the menu at that node, and its position changes
            // move the menu selection.
            _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Subscribe(SyncMenuStateWithCarouselContent);
            _eventAggregator.GetEvent<SyncSelectedMenuItemToCarouselPosEvent>().Subscribe(SyncSelectedMenuItemToCarouselPos);
            _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Subscribe(UpdateDownloadProgress);
            // The root event carries a node id for a full navigation reset; the reset event's bool
            // says whether the reset came from a content update.
            _eventAggregator.GetEvent<GoToRootEvent>().Subscribe(DoGoToRootClicked);
            _eventAggregator.GetEvent<MenuResetEvent>().Subscribe(ResetMenu);
        }
        /// <summary>
        /// Also starts Categories as an empty collection, so the bound list and later lookups such
        /// as FirstOrDefault have a collection to use.
        /// </summary>
        private void InstantiateCommands()
        {
            Categories = new ObservableCollection<Grouping<SelectCategoryViewModel, ExpandableMenuItem>>();
            ExpandClicked = new DelegateCommand<Grouping<SelectCategoryViewModel, ExpandableMenuItem>>(DoExpandClicked);
            ItemClicked = new DelegateCommand<Grouping<SelectCategoryViewModel, ExpandableMenuItem>>(DoItemClicked);
            DownloadClicked = new DelegateCommand<ExpandableMenuItem>(DoDownloadClicked);
            ChildItemSelected = new DelegateCommand<ExpandableMenuItem>(DoChildItemSelected);
            BackClicked = new DelegateCommand<string>(DoBackClicked);
            GoToTemplate = new DelegateCommand<string>(DoGoToTemplate);
            GoToRootClicked = new DelegateCommand<string>(DoGoToRootClicked);
            ChildItemClick = new DelegateCommand<ExpandableMenuItem>(DoChildItemClicked);
            OpenHelpPage = new DelegateCommand(DoOpenHelpPage);
            OpenSearchPage = new DelegateCommand(DoOpenSearchPage);
            OpenSettingsPage = new DelegateCommand(DoOpenSettingsPage);
            OpenAuxiliaryPageAuthenticated = new DelegateCommand<string>(DoOpenAuxiliaryPageAuthenticated);
        }
        #endregion

        #region Command Execution
        /// <summary>
        /// A header holds rows only after it has been opened, and DoExpandClicked toggles, so this
        /// closes the first open header before hiding the master pane and returning the carousel to
        /// index 0.
        /// </summary>
        private void DoGoToTemplate(string param)
        {
            var category = Categories.FirstOrDefault(c => c.Count > 0);
            if (category != null)
            {
                DoExpandClicked(category);
            }
            _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(false);
            _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);
        }
        /// <summary>
        /// Async void, so callers do not wait for the rows. After the toggle, any row whose id
        /// matches the carousel's current article is flagged; a header that was just closed has no
        /// rows, so nothing is flagged.
        /// </summary>
        private async void DoExpandClicked(Grouping<SelectCategoryViewModel, ExpandableMenuItem> category)
        {
            await PopulateCategoryItems(category);

            foreach (var expandableMenuItem in category)
            {
                if (expandableMenuItem.Id.Equals(SelectedArticleId))
                {
                    expandableMenuItem.Selected = true;
                }
            }
        }
        /// <summary>
        /// Every header open or close in this class goes through here, so calling it on an already
        /// open header closes it.
        /// </summary>
        private async Task PopulateCategoryItems(Grouping<SelectCategoryViewModel, ExpandableMenuItem> category)
        {
            if (category == null)
                return;
            // Toggles the group open or closed. Opening appends freshly fetched children unless a
            // second tap closed the group while they were fetched; closing clears them.
            category.Key.Selected = !category.Key.Selected;
            if (category.Key.Selected)
            {
                // If the fetch throws, the error is logged and the header stays open with no rows.
                var dbChildItems = new List<ExpandableMenuItem>();
                try
                {
                    dbChildItems = await GetChildItems(category.Key.Category);
                }
                catch (Exception ex)
                {
                    await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                }

                if (category.Key.Selected)
                {
                    category.AddRange(dbChildItems);
                }
            }
            else
            {
                category.Clear();
            }
        }
        /// <summary>
        /// Builds a header's rows in three passes: collect structure nodes, optionally put a
        /// "homepage" proxy row first, then turn each node into a row and order the list.
        /// Exceptions from the first two passes reach PopulateCategoryItems' catch; only the
        /// ordering step catches its own.
        /// </summary>
        private async Task<List<ExpandableMenuItem>> GetChildItems(MenuCategory category)
        {
            List<Structure> childStructureItems = new List<Structure>();

            // A group header fetches its group's nodes by name. The all-content header, whose id
            // is RootParentId, joins the children of every root node in root order. Any other
            // header takes its own direct children.
            if (!string.IsNullOrWhiteSpace(category.Group))
            {
                childStructureItems = await _contentRepository.GetChildStructureNodesOfGroupAsync(category.Group);
            }
            else if (category.Id == (string)Application.Current.Resources["RootParentId"])
            {
                var rootNodeIds = await _contentRepository.GetMultipleRootNodeIdsAsync();
                foreach (var rootNodeId in rootNodeIds)
                {
                    childStructureItems.AddRange(await _contentRepository.GetChildStructureNodesAsync(rootNodeId));
                }
            }
            else
            {
                childStructureItems = await _contentRepository.GetChildStructureNodesAsync(category.Id);
            }
            var menuChildItems = new List<ExpandableMenuItem>();

            // The proxy row appears only for feed-based or tag-based folders, or for top-level
            // folders with no parent.
            if ((bool)Application.Current.Resources["AddGoToTemplateItemInMenu"])
            {
                // The publishing type is looked up again for ordering further down, outside this
                // flag check.
                var publishigType = await _contentRepository.GetFolderPublishingType(category.Id);
                var isPublicationParent = await IsPublicationParentFolder(category.Id);

                if (publishigType == ContentPublishingType.FeedBased || publishigType == ContentPublishingType.TagBased || isPublicationParent)
                {
                    // The proxy reuses the folder's own id with IsTemplateProxy set, which
                    // DoChildItemClicked turns into carousel navigation to the folder rather than
                    // opening it. It is stamped with the current time.
                    menuChildItems.Add(
                      new ExpandableMenuItem()
                      {
                          Id = category.Id,
                          Title = "View " + category.Title + " homepage",
                          PublishedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                          IsTemplateProxy = true,
                          ShowDownloadButton = false,
                          ShowDownloadedState = false
                      });
                }
            }

            foreach (var child in childStructureItems)
            {
                // Each node needs its own lookup by id and table name for its name and download
                // state; only the first result is used, and nodes with no result are skipped.
                var nodes = await _contentRepository.GetChildStructureNodesWithNameAsync(child.NodeId, child.TableName);
                if ((nodes == null) || (nodes.Count == 0))
                {
                    continue;
                }
                var item = nodes.FirstOrDefault();

                // Lower-casing makes the "ad |" test case-insensitive, so a node named "AD |
                // Spring" is left out of the menu.
                if (item.NodeName.ToLower().Contains("ad |"))
                {
                    continue;
                }

                menuChildItems.Add(
                    new ExpandableMenuItem()
                    {
                        Id = child.NodeId,
                        Title = _stringsManager.TrunicateTitleForMenu(item.NodeName, 80, 50),
                        IsDownloaded = Convert.ToBoolean(item.IsDownloaded),
                        IsMasterFolder = item.NodeIsMasterFolder,
                        PublishedDate = item.NodePublishedDate
                    });
            }
            // Feed-based and tag-based folders, groups, root publications and the all-content
            // header list newest first. Other folders keep the repository's order.
            // OrderByDescending is stable, so rows with equal dates keep their fetched order, and
            // the proxy row stays ahead of them.
            try
            {
                var publishingType = await _contentRepository.GetFolderPublishingType(category.Id);
                if (publishingType == ContentPublishingType.TagBased || publishingType == ContentPublishingType.FeedBased)
                {
                    return menuChildItems.OrderByDescending(n => n.PublishedDateTime).ToList();
                }

                var multipleRootNodeIds = await _contentRepository.GetMultipleRootNodeIdsAsync();
                if ((category.MenuItemType == MenuItemType.Group) || (multipleRootNodeIds.Contains(category.Id))
                    || (category.Id == (string)Application.Current.Resources["RootParentId"]))
                {
                    return menuChildItems.OrderByDescending(n => n.PublishedDateTime).ToList();
                }

                return menuChildItems.ToList();
            }
            catch (Exception ex)
            {
                // If the ordering lookups throw, the rows come back unordered instead of being
                // lost.
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return menuChildItems;
            }
        }
        /// <summary>
        /// A folder with a null, empty or whitespace parent id counts as top-level and returns
        /// true.
        /// </summary>
        private async Task<bool> IsPublicationParentFolder(string id)
        {
            var parentId = await _contentRepository.GetParentFolderIdForNodeIdAsync(id);

            if (string.IsNullOrWhiteSpace(parentId))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// A proxy row sends the carousel to its folder with the folder's name and index 0, and it
        /// does this the same way in both branches. Other rows open through DoChildItemSelected
        /// when root items are grouped or the row is a master folder. Otherwise the row's place in
        /// the issue decides the route.
        /// </summary>
        private void DoChildItemClicked(ExpandableMenuItem item)
        {
            // Both branches use ?.Name, so a proxy row whose id is no folder (a group's) gets no
            // title.
            if (GroupRootLevelItems || item.IsMasterFolder)
            {
                if (item.IsTemplateProxy)
                {
                    var msg = new ContentNavigationMessage
                    {
                        NodeId = item.Id,
                        NodeTitle = _contentRepository.GetFolderName(item.Id)?.Name
                    };
                    _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(msg);
                    _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);
                }
                else
                {
                    DoChildItemSelected(item);
                }
            }
            else
            {
                if (item.IsTemplateProxy)
                {
                    var itemTappedMsg = new ContentNavigationMessage
                    {
                        NodeId = item.Id,
                        NodeTitle = _contentRepository.GetFolderName(item.Id)?.Name,
                    };
                    _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(itemTappedMsg);
                    _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);
                }
                else
                {
                    try
                    {
                        // Rows under a grouped master folder that are listed in any current header
                        // are treated as plain item taps. Everything else closes the master pane
                        // and jumps within the issue. An exception from the lookup is logged and
                        // nothing is navigated.
                        var parentFolder = _contentRepository.GetParentMasterFolderForNodeId(item.Id);
                        if (!string.IsNullOrWhiteSpace(parentFolder.Group) && Categories.Any(x => x.Any(y => y.Id == item.Id)))
                        {
                            MenuItemTapped(item.Id);
                            return;
                        }
                        _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(false);
                        _eventAggregator.GetEvent<GoToNodeInIssueEvent>().Publish(item.Id);
                    }
                    catch (Exception ex)
                    {
                        // The method is synchronous, so the log post runs without being awaited.
                        _ = _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                    }
                }
            }
        }
        /// <summary>
        /// Routes a header tap by item type. Articles open directly. Folders either load the
        /// carousel and toggle their rows, or only toggle, depending on master status, MenuMode and
        /// MenuGroupTapOnlyPopulatesItems. Groups send a group-name message and toggle. The
        /// all-content header toggles or resets navigation. A master folder in a mode other than
        /// Root or FolderContent, and any other type, falls through to the ShouldOpenHomeFromMenu
        /// block.
        /// </summary>
        private async void DoItemClicked(Grouping<SelectCategoryViewModel, ExpandableMenuItem> title)
        {
            // Copied once so every branch below tests the mode as it was at the moment of the tap.
            var menuMode = MenuMode;
            if (title.Key.Category.MenuItemType == MenuItemType.ArticleHtml)
            {
                MenuItemTapped(title.Key.Category.Id);
                return;
            }
            if (title.Key.Category.MenuItemType == MenuItemType.Folder)
            {
                if (title.Key.Category.IsMasterFolder)
                {
                    if (menuMode == MenuMode.Root)
                    {
                        LoadSelectedContentInCarousel(title.Key.Category.Id, title.Key.Category.Title);
                        await PopulateCategoryItems(title);
                        return;
                    }
                    if (menuMode == MenuMode.FolderContent)
                    {
                        if ((bool)Application.Current.Resources["MenuGroupTapOnlyPopulatesItems"])
                        {
                            await PopulateCategoryItems(title);
                            return;
                        }
                        LoadSelectedContentInCarousel(title.Key.Category.Id, title.Key.Category.Title);
                        await PopulateCategoryItems(title);
                        return;
                    }
                }
                else
                {
                    await PopulateCategoryItems(title);
                    return;
                }
            }
            else if (title.Key.Category.MenuItemType == MenuItemType.Group)
            {
                // This message has no node id; the group name stands in for it.
                var itemTappedMsg = new ContentNavigationMessage
                {
                    NodeTitle = title.Key.Category.Title,
                    NodeGroupName = title.Key.Category.Group
                };
                _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(itemTappedMsg);
                _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);

                await PopulateCategoryItems(title);
                return;
            }
            else if (title.Key.Category.MenuItemType == MenuItemType.MultiplePublicationsParent)
            {
                if ((bool)Application.Current.Resources["MenuGroupTapOnlyPopulatesItems"])
                {
                    await PopulateCategoryItems(title);
                    return;
                }
                // The id is lower-cased before it goes into the carousel URI.
                await ResetNavStackNavigateToCarouselNodeAsync(title.Key.Category.Id.ToLower());
                return;
            }

            // Publishing CarouselContentNavigationEvent also reaches this view model's
            // SyncMenuStateWithCarouselContent, so the menu reloads at this node as well.
            if ((bool)Application.Current.Resources["ShouldOpenHomeFromMenu"])
            {
                var itemTappedMsg = new ContentNavigationMessage
                {
                    NodeId = title.Key.Category.Id,
                    NodeTitle = title.Key.Category.Title,
                };
                _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(itemTappedMsg);
                _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(itemTappedMsg);
                _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);
            }
            else
            {
                // The root entry either opens in place, with the outer header style, or replaces
                // the menu with its children.
                if (title.Key.Category.Id == RootNodeId)
                {
                    if (GroupRootLevelItems)
                    {
                        // Not awaited, so the style switch below runs before the rows arrive.
                        DoExpandClicked(title);

                        ShoudMenuHeaderUseInnerStyle(false);
                    }
                    else
                    {
                        await TryLoadMenuItems(title.Key.Category.Id);
                    }
                }
                else if (title.Key.Category.IsMasterFolder)
                {
                    // The menu moves down into a master folder only once that folder is
                    // downloaded, but the carousel message is sent either way. Back navigation and
                    // the inner style are set at once here, and LoadCurrentMenuItemsAndChangeTitle
                    // sets them again if its load succeeds.
                    if (_contentRepository.GetFolderIsDownloaded(title.Key.Category.Id))
                    {
                        _ = LoadCurrentMenuItemsAndChangeTitle(title.Key.Category.Id, title.Key.Category.Title);

                        ShoudMenuHeaderUseInnerStyle(true);
                        CanGoBack = true;
                        PrevParentId = RootNodeId;
                    }
                    var msg = new ContentNavigationMessage
                    {
                        NodeId = title.Key.Category.Id,
                        NodeTitle = title.Key.Category.Title
                    };
                    _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(msg);
                    _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);

                }
                else
                {
                    await PopulateCategoryItems(title);
                }
            }
        }
        /// <summary>
        /// Always moves the carousel to the node at index 0. If the folder belongs to a group, or
        /// ShouldReloadMenuItmes is on, it also publishes CarouselContentNavigationEvent, which
        /// makes this menu reload at that folder.
        /// </summary>
        private void LoadSelectedContentInCarousel(string nodeId, string title)
        {
            var msg = new ContentNavigationMessage
            {
                NodeId = nodeId,
                NodeTitle = title
            };
            _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(msg);
            _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);
            if (!string.IsNullOrWhiteSpace(_contentRepository.GetFolder(nodeId).Group) || (bool)Application.Current.Resources["ShouldReloadMenuItmes"])
            {
                _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(msg);
            }
        }
        /// <summary>
        /// The master pane is hidden before the tap message goes out.
        /// </summary>
        private void MenuItemTapped(string id)
        {
            _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(false);

            var msg = new ItemTappedMessage
            {
                NodeId = id
            };
            _eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(msg);
        }
        /// <summary>
        /// Leaves the title, back state and style untouched when the folder could not be shown. An
        /// empty folder has already dropped the menu back to root by then.
        /// </summary>
        private async Task LoadCurrentMenuItemsAndChangeTitle(string nodeId, string title)
        {
            if (!await TryLoadMenuItems(nodeId))
            {
                return;
            }
            FolderTitle = title;
            // With CapitaliseTitles on, "Spring Issue" is shown as "SPRING ISSUE".
            if ((bool)Application.Current.Resources["CapitaliseTitles"])
            {
                FolderTitle = title.ToUpper();
            }
            // The "back to all issues" label is the parent folder's name when
            // UsePubNameToGoToAllIssues is on and a parent exists. Otherwise it is the
            // allContentItemsRootTitle resource.
            if ((bool)Application.Current.Resources["UsePubNameToGoToAllIssues"])
            {
                var parent = _contentRepository.GetParentFolderNameForNodeId(nodeId);
                if (String.IsNullOrWhiteSpace(parent))
                {
                    parent = (string)Application.Current.Resources["allContentItemsRootTitle"];
                }
                CurrentPublicationTitle = parent;
            }
            else
            {
                CurrentPublicationTitle = (string)Application.Current.Resources["allContentItemsRootTitle"];
            }
            ShoudMenuHeaderUseInnerStyle(true);
            CanGoBack = true;
            PrevParentId = RootNodeId;
        }
        /// <summary>
        /// Follows the carousel. It finds the header for the shown node's parent folder, loads that
        /// folder's parent level if the header is not listed, opens the header if it is closed and
        /// selects the matching row. A parent that is a master folder and not listed stops the
        /// sync.
        /// </summary>
        private async void SyncSelectedMenuItemToCarouselPos(string carouselNodeId)
        {
            try
            {
                SelectedArticleId = carouselNodeId;
                var carouselItemParent = _contentRepository.GetParentFolderForNodeId(carouselNodeId);
                if (carouselItemParent != null)
                {
                    var category = Categories.FirstOrDefault(g => g.Key.Category.Id == carouselItemParent.Id);
                    if (category == null)
                    {
                        if (carouselItemParent.IsMasterFolder)
                        {
                            return;
                        }

                        var parent = _contentRepository.GetParentFolderForNodeId(carouselItemParent.Id);
                        await LoadCurrentMenuItemsAndChangeTitle(parent.Id, parent.Name);

                        category = Categories.FirstOrDefault(g => g.Key.Category.Id == carouselItemParent.Id);
                    }
                    // Opening only a closed header matters because PopulateCategoryItems toggles,
                    // and calling it on an open one would close it.
                    if (!category.Key.Selected)
                    {
                        await PopulateCategoryItems(category);
                    }

                    var selectedMenuItem = category.FirstOrDefault(c => c.Id == carouselNodeId);
                    if (selectedMenuItem != null)
                    {
                        SelectedMenuItem = selectedMenuItem;
                    }
                }
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// The carousel's node becomes the menu level, titled with the message's node title.
        /// </summary>
        private async void SyncMenuStateWithCarouselContent(ContentNavigationMessage message)
        {
            await LoadCurrentMenuItemsAndChangeTitle(message.NodeId, message.NodeTitle);
        }

        /// <summary>
        /// Handler for the list's selection event. Headers and rows are told apart by runtime type.
        /// Any other value, including null when the selection is cleared, is ignored.
        /// </summary>
        public void HandleMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is Grouping<SelectCategoryViewModel, ExpandableMenuItem>)
            {
                var menuItem = e.SelectedItem as Grouping<SelectCategoryViewModel, ExpandableMenuItem>;
                ItemClicked.Execute(menuItem);
            }
            else if (e.SelectedItem is ExpandableMenuItem)
            {
                var menuItem = e.SelectedItem as ExpandableMenuItem;
                ChildItemSelected.Execute(menuItem);
            }
        }
        /// <summary>
        /// Wraps the row in a temporary closed header so folder rows follow the same path as header
        /// taps. Only repository folders get the Folder type; anything else is opened as an item
        /// after the master pane is hidden.
        /// </summary>
        private void DoChildItemSelected(ExpandableMenuItem menuItem)
        {
            try
            {

                var titleGrouping = new Grouping<SelectCategoryViewModel, ExpandableMenuItem>
                (new SelectCategoryViewModel()
                {
                    Category = new MenuCategory() { Id = menuItem.Id, Title = menuItem.Title, IsMasterFolder = menuItem.IsMasterFolder },
                    Selected = false
                }, new List<ExpandableMenuItem>());

                if (_contentRepository.IsFolder(menuItem.Id))
                {
                    titleGrouping.Key.Category.MenuItemType = MenuItemType.Folder;
                    // DoItemClicked is async void, so this try catches only what it throws before
                    // its first await.
                    DoItemClicked(titleGrouping);
                }
                else
                {
                    _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(false);
                    var msg = new ItemTappedMessage
                    {
                        NodeId = menuItem.Id
                    };
                    _eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(msg);
                }
            }
            catch (Exception ex)
            {
                _ = _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Also the handler for GoToRootEvent.
        /// </summary>
        public async void DoGoToRootClicked(string rootNodeId)
        {
            await ResetNavStackNavigateToCarouselNodeAsync(rootNodeId);
        }
        private async Task ResetNavStackNavigateToCarouselNodeAsync(string rootNodeId)
        {
            // The leading slash makes Prism replace the whole navigation stack. For node "abc" the
            // URI is "/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?nodeId=abc".
            await _navigationService.NavigateAsync("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?nodeId=" + rootNodeId);
        }
        /// <summary>
        /// A reset caused by a content update is ignored while a folder level is shown, so the
        /// user's place is kept. Other resets always return to root.
        /// </summary>
        private void ResetMenu(bool isCalledFromContentUpdate = false)
        {
            if (isCalledFromContentUpdate && MenuMode != MenuMode.Root)
            {
                return;
            }
            ShoudMenuHeaderUseInnerStyle(false);
            LoadRootMenuItems();
            CanGoBack = false;
        }

        /// <summary>
        /// Opens login Page if user is not authenticated for authenticated content.
        /// </summary>
        /// <param name="isFreeContent"></param>
        /// <returns>Returns true if user is authenticated or content is free, false otherwise</returns>
        private async Task<bool> HandleAuthenticationRequiredEvent(bool isFreeContent)
        {
            // A logged-in, authorized user, or free content, passes without any navigation.
            var isAuthenticated = true;
            var currentUser = _contentRepository.GetCurrentUser();
            if (currentUser == null || !currentUser.IsAuthorized)
            {
                if (!isFreeContent)
                {
                    // The flag is set before navigating, so a second call made while the login
                    // page is open returns false instead of pushing it again.
                    if (Application.Current.Properties.ContainsKey("IsLoginPageOpen") && (bool)Application.Current.Properties["IsLoginPageOpen"])
                    {
                        return false;
                    }
                    Application.Current.Properties["IsLoginPageOpen"] = true;
                    await _navigationService.NavigateAsync("LoginPage");
                    isAuthenticated = false;
                }
            }
            return isAuthenticated;
        }
        /// <summary>
        /// Starts a download from a menu row. It first checks the network and the user's rights. If
        /// "IsDonloadingInProgress" is true, the id is queued. Otherwise this call downloads the
        /// item, then drains the queue. Each call builds its own ContentManager.
        /// </summary>
        private async void DoDownloadClicked(ExpandableMenuItem menuItem)
        {
            var contentManager = new ContentManager(_contentRepository, _eventAggregator, _analytics, _dialogService,_errorLog);
            try
            {
                if (!NetworkService.CheckNetworkStatus())
                {
                    await _dialogService.DisplayAlertAsync("No Connection", "Please connect to the internet in order to download this issue", "OK");
                    return;
                }
                if (!await HandleUserAuthorizationAsync(menuItem.Id))
                {
                    return;
                }
                // A queued row shows the queued icon and a running download shows the progress
                // bar. Both set IsDownloaded first, so the download button is hidden straight
                // away.
                if (Application.Current.Properties.ContainsKey("IsDonloadingInProgress") && (bool)Application.Current.Properties["IsDonloadingInProgress"])
                {
                    menuItem.ShowDownloadedState = false;
                    menuItem.ShowQueuedIcon = true;
                    menuItem.IsDownloaded = true;
                }
                else
                {
                    menuItem.IsDownloaded = true;
                    menuItem.ShowDownloadedState = false;
                    menuItem.ShowProgressBar = true;
                }


                if (Application.Current.Properties.ContainsKey("IsDonloadingInProgress") && (bool)Application.Current.Properties["IsDonloadingInProgress"])
                {
                    // The shared queue list is created on first use. Either way this call ends
                    // here and leaves the downloading to the call already running.
                    if (Application.Current.Properties.ContainsKey("DownloadsQueue"))
                    {
                        ((List<string>)Application.Current.Properties["DownloadsQueue"]).Add(menuItem.Id);
                        return;
                    }
                    else
                    {
                        Application.Current.Properties["DownloadsQueue"] = new List<string>() { menuItem.Id };
                        return;
                    }
                }
                else
                {
                    _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0);
                    if (await contentManager.GetContent(menuItem.Id))
                    {
                        // Single quotes in the id are doubled for the SQL literal, so O'Neil
                        // becomes 'O''Neil'.
                        var query = $"UPDATE Folder SET IsDownloaded = 1 WHERE Id = '{menuItem.Id?.Replace("'", "''")}'";
                        await _contentRepository.ExecuteSQLCommandAsync(query);

                        _eventAggregator.GetEvent<UpdateRootTemplateAfterDownloadFromMenu>().Publish();
                        menuItem.IsDownloaded = true;
                    }
                    else
                    {
                        // A failed download shows the row's download button again and reports the
                        // issue by title.
                        menuItem.IsDownloaded = false;
                        await _dialogService.DisplayAlertAsync("Download problem", $"There was a problem downloading issue {menuItem.Title}. Please try again later.", "OK");
                    }

                    menuItem.ShowDownloadedState = true;
                    menuItem.ShowProgressBar = false;
                    _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0);

                    // The queue is read again from Properties on every pass, so ids added by other
                    // taps during the drain are still processed.
                    if (Application.Current.Properties.ContainsKey("DownloadsQueue"))
                    {
                        while (((List<string>)Application.Current.Properties["DownloadsQueue"]).Count > 0)
                        {
                            string topItemInQueue = ((List<string>)Application.Current.Properties["DownloadsQueue"]).First();
                            // A queued row is looked up only among the rows of the first open
                            // header. If no header is open or the id is not there, the download
                            // still runs but no row is updated.
                            var queuedMenuItem = Categories?.FirstOrDefault(c => c.Key.Selected)?.FirstOrDefault(m => m.Id == topItemInQueue);

                            if (queuedMenuItem == null)
                            {
                                // The pause is 5 seconds when the row is not visible and 2 seconds
                                // when it is.
                                await Task.Delay(5000);
                            }
                            else
                            {
                                await Task.Delay(2000);
                            }
                            if (queuedMenuItem != null)
                            {
                                queuedMenuItem.ShowDownloadedState = false;
                                queuedMenuItem.ShowQueuedIcon = false;
                                queuedMenuItem.ShowProgressBar = true;
                            }

                            // The result decides the row's final state below. Ids are removed by
                            // value only after their attempt, so a duplicate id in the queue is
                            // downloaded again.
                            var queuedIsDownloaded = await contentManager.GetContent(topItemInQueue);

                            if (queuedMenuItem != null)
                            {
                                _eventAggregator.GetEvent<UpdateRootTemplateAfterDownloadFromMenu>().Publish();
                                queuedMenuItem.ShowDownloadedState = true;
                                queuedMenuItem.ShowProgressBar = false;
                                // A failed download shows the row's download button again.
                                queuedMenuItem.IsDownloaded = queuedIsDownloaded;
                            }
                            _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0);
                            ((List<string>)Application.Current.Properties["DownloadsQueue"]).Remove(topItemInQueue);
                        }
                    }
                }

                // Reached only by the call that ran downloads; queuing calls returned earlier.
                Application.Current.Properties["IsDonloadingInProgress"] = false;
            }
            catch (Exception ex)
            {
                // A download that threw is no longer in progress, and its row offers the download
                // again unless the issue was stored.
                Application.Current.Properties["IsDonloadingInProgress"] = false;
                menuItem.IsDownloaded = _contentRepository.GetFolderIsDownloaded(menuItem.Id);
                menuItem.ShowDownloadedState = true;
                menuItem.ShowProgressBar = false;
                _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0);
                await _errorLog.PostErrorMessage(_contentRepository, $"There was a problem downloading issue from the menu: {ex.Message}", ex.StackTrace);
            }
            finally
            {
                contentManager = null;
            }
        }
        /// <summary>
        /// Back is offered only while CanGoBack is true, so toggling it turns it off. The menu then
        /// returns to root with the outer style.
        /// </summary>
        private void DoBackClicked(string prevParentId)
        {
            ShoudMenuHeaderUseInnerStyle(false);
            CanGoBack = !CanGoBack;
            LoadRootMenuItems();
        }
        /// <summary>
        /// Async void, so callers continue before the headers arrive. A null or empty root list
        /// leaves the current Categories as they are. Without grouping, the first root's children
        /// become the menu and the mode turns to FolderContent.
        /// </summary>
        private async void LoadRootMenuItems()
        {
            Application.Current.Properties["MenuMode"] = MenuMode.Root;
            MenuMode = MenuMode.Root;

            var rootNodeIdsAsync = await _contentRepository.GetMultipleRootNodeIdsAsync();
            // Applied before the null check, since CustomOrdering passes its input through
            // unchanged when the flag is off.
            rootNodeIdsAsync = CustomOrdering(rootNodeIdsAsync);
            if ((rootNodeIdsAsync == null) || (rootNodeIdsAsync.Count == 0))
            {
                return;
            }

            if (GroupRootLevelItems)
            {
                var categories = new ObservableCollection<Grouping<SelectCategoryViewModel, ExpandableMenuItem>>();
                // With several roots there is one header per root, optionally led by an
                // all-content header whose id is RootParentId. GetChildItems uses that id to join
                // the children of every root.
                if (rootNodeIdsAsync.Count > 1)
                {
                    if ((bool)Application.Current.Resources["GroupAllContentInTopMenuItem"])
                    {
                        categories.Add(
                       new Grouping<SelectCategoryViewModel, ExpandableMenuItem>(new SelectCategoryViewModel()
                       {
                           Category = new MenuCategory()
                           {
                               Title = (string)Application.Current.Resources["GroupAllContentInTopMenuItemName"],
                               Id = (string)Application.Current.Resources["RootParentId"],
                               MenuItemType = MenuItemType.MultiplePublicationsParent
                           },
                           Selected = false
                       }, new List<ExpandableMenuItem>()));
                    }
                    foreach (var rootNodeId in rootNodeIdsAsync)
                    {
                        var folderNode = _contentRepository.GetFolderNameAndIsMaster(rootNodeId);
                        categories.Add(
                        new Grouping<SelectCategoryViewModel, ExpandableMenuItem>(new SelectCategoryViewModel()
                        {
                            Category = new MenuCategory() { Id = rootNodeId, Title = folderNode.Name, IsMasterFolder = folderNode.IsMasterFolder },
                            Selected = false
                        }, new List<ExpandableMenuItem>()));
                    }
                }
                else //in case we have only one root element - default home screen case
                {
                    categories.Add(
                    new Grouping<SelectCategoryViewModel, ExpandableMenuItem>(new SelectCategoryViewModel()
                    {
                        Category = new MenuCategory() { Id = rootNodeIdsAsync[0], Title = "ALL ISSUES" },
                        Selected = false
                    }, new List<ExpandableMenuItem>()));
                }
                // The headers are built in a local collection and assigned once, so the view sees
                // one replacement rather than many adds.
                Categories = categories;
                if ((bool)Application.Current.Resources["ExpandFirstSectionInMainMenuOnGoToRoot"])
                {
                    DoExpandClicked(categories[0]);
                }
            }
            else
            {
                await TryLoadMenuItems(rootNodeIdsAsync[0]);
            }
        }
        /// <summary>
        /// Shows the children of parentId as headers. It returns true once they are shown. It
        /// returns false when the folder is empty, after falling back to root, or when an exception
        /// was logged. The mode and colour change before the children are read.
        /// </summary>
        private async Task<bool> TryLoadMenuItems(string parentId)
        {
            try
            {
                Application.Current.Properties["MenuMode"] = MenuMode.FolderContent;
                MenuMode = MenuMode.FolderContent;
                PublicationColor = SetNavBarColor(parentId);

                // Names are filled in for every node. Only Folder-table nodes also get group,
                // master flag and published date, so other nodes sort by whatever date they
                // already carry.
                var childrenNodeIds = _contentRepository.GetChildrenNodeIdAndTableName(parentId);
                foreach (var structureNode in childrenNodeIds)
                {
                    structureNode.NodeName = _contentRepository.GetNodeNameByIdAndTableName(structureNode.NodeId, structureNode.TableName);
                    if (structureNode.TableName == "Folder")
                    {
                        structureNode.Group = _contentRepository.GetNodeGroupByIdAndTableName(structureNode.NodeId, structureNode.TableName);
                        structureNode.NodeIsMasterFolder = _contentRepository.GetNodeIsMasterFolderByIdAndTableName(structureNode.NodeId, structureNode.TableName);
                        structureNode.NodePublishedDate = _contentRepository.GetPublishedDateByIdAndTableName(structureNode.NodeId, structureNode.TableName);
                    }
                }

                childrenNodeIds = childrenNodeIds.OrderByDescending(x => x.NodePublishedDateTime).ToList();
                if (childrenNodeIds.Count == 0)
                {
                    LoadRootMenuItems();
                    return false;
                }

                // Removes the first child whose id matches MenuNodeIdsToIgnore. If none matches,
                // Remove gets null and the list is unchanged.
                if ((bool)Application.Current.Resources["ApplyCustomMenuItemsLogic"])
                {
                    var itemNodeIdToIgnore = (string)Application.Current.Resources["MenuNodeIdsToIgnore"];
                    var itemIdentifiedForRemoval = childrenNodeIds.FirstOrDefault(x => x.NodeId == itemNodeIdToIgnore);
                    childrenNodeIds.Remove(itemIdentifiedForRemoval);
                }

                // Ungrouped, non-ad children become headers typed by parsing the table name. The
                // table name must match a MenuItemType member exactly, for example "Folder"; any
                // other name throws and the load is logged as failed. Deduping by id keeps the
                // first, newest copy.
                List<SelectCategoryViewModel> typedItems = childrenNodeIds.Where(x => !x.NodeName.ToLower().Contains("ad |") && string.IsNullOrWhiteSpace(x.Group)) //avoid group structure items here
                                                                        .Select(x => new SelectCategoryViewModel()
                                                                        {
                                                                            Category = new MenuCategory()
                                                                            {
                                                                                Id = x.NodeId,
                                                                                Title = x.NodeName,
                                                                                MenuItemType = (MenuItemType)Enum.Parse(typeof(MenuItemType), x.TableName),
                                                                                IsMasterFolder = x.NodeIsMasterFolder
                                                                            },
                                                                            Selected = false
                                                                        })
                             .GroupBy(sc => new { sc.Category.Id }) // for some reason grouping avoids repeating carousel items in the menu
                             .Select(g => g.First()).ToList();

                // Grouped children collapse to one header per group name. Children in groups
                // "Features", "Features" and "News" give two headers. Every group header has the
                // id "group1"; GetChildItems finds their rows by group name instead.
                var groupTypeItems = childrenNodeIds.Where(x => !x.NodeName.ToLower().Contains("ad |") && !string.IsNullOrWhiteSpace(x.Group))
                                                      .Select(x => new SelectCategoryViewModel()
                                                      {
                                                          Category = new MenuCategory()
                                                          {
                                                              Id = "group1",
                                                              Title = x.Group,
                                                              Group = x.Group,
                                                              MenuItemType = MenuItemType.Group
                                                          },
                                                          Selected = false
                                                      })
                                                      .GroupBy(sc => new { sc.Category.Group }) // for some reason grouping avoids repeating carousel items in the menu
                                                      .Select(g => g.First()).ToList();

                // Group headers come first, followed by the ungrouped headers in date order.
                groupTypeItems.AddRange(typedItems);

                var _tempCategories = new ObservableCollection<Grouping<SelectCategoryViewModel, ExpandableMenuItem>>();
                groupTypeItems.ForEach(sc => _tempCategories.Add(new Grouping<SelectCategoryViewModel, ExpandableMenuItem>(sc, new List<ExpandableMenuItem>())));
                Categories = _tempCategories;

            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return false;
            }
            return true;

        }
        /// <summary>
        /// When SupportRootParentsCustomOrdering is on, the repository's root list is replaced by a
        /// fixed list of four ids in that order, even if the input was null or empty.
        /// </summary>
        private List<string> CustomOrdering(List<string> rootNodeIds)
        {
            if ((bool)Application.Current.Resources["SupportRootParentsCustomOrdering"])
            {
                return new List<string>()
                {
                    "580c985b-b280-4bb8-9290-3e1b6529e9cd",
                    "a0f85026-39b3-4f41-b372-d65873bd363f",
                    "f37cf25d-8394-4d50-b116-878c5127cea4",
                    "1f779e67-ed10-4c0a-a920-8e8a324ab051"
                };
            }
            return rootNodeIds;
        }
        /// <summary>
        /// Hides the master pane, then pushes the help page with its page-type parameter without
        /// waiting for the navigation.
        /// </summary>
        private void DoOpenHelpPage()
        {
            _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(false);
            var parameter = new NavigationParameters
            {
               { "helpPageType", "helpPage" }
            };
            _ = _navigationService.GetNavigationUriPath();
            _ = _navigationService.NavigateAsync("HelpPage", parameter);
        }
        private void DoOpenSearchPage()
        {
            _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(false);
            _ = _navigationService.NavigateAsync("SearchPage");
        }
        /// <summary>
        /// Unlike search and help, this navigation is awaited; a relative name pushes onto the
        /// current stack.
        /// </summary>
        private async void DoOpenSettingsPage()
        {
            _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(false);
            await _navigationService.NavigateAsync("SettingsPage");
        }
        /// <summary>
        /// Treats the page as paid content, so a user who is not authorized gets the login page
        /// instead and the requested page is not opened.
        /// </summary>
        private async void DoOpenAuxiliaryPageAuthenticated(string pageName)
        {
            try
            {
                var isAuthenticated = await HandleAuthenticationRequiredEvent(false);
                if (isAuthenticated)
                {
                    await _navigationService.NavigateAsync(pageName);
                }
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Does nothing unless SupportDifferentStylesForRootAndFolderMenuLevel is on. Otherwise it
        /// copies the inner or outer values into the menuBackgroundColorDynamic and
        /// menuFontItemTitle keys, so anything that reads those keys dynamically restyles.
        /// </summary>
        private void ShoudMenuHeaderUseInnerStyle(bool isInnerStyle)
        {
            if (!(bool)Application.Current.Resources["SupportDifferentStylesForRootAndFolderMenuLevel"])
            {
                return;
            }
            if (isInnerStyle)
            {
                Application.Current.Resources["menuBackgroundColorDynamic"] = Application.Current.Resources["menuBackgroundColorInner"];
                Application.Current.Resources["menuFontItemTitle"] = Application.Current.Resources["menuFontItemTitleInner"];
            }
            else
            {
                Application.Current.Resources["menuBackgroundColorDynamic"] = Application.Current.Resources["menuBackgroundColorOuter"];
                Application.Current.Resources["menuFontItemTitle"] = Application.Current.Resources["menuFontItemTitleOuter"];
            }
        }
        private void UpdateDownloadProgress(double downloadProgress)
        {
            DownloadProgress = downloadProgress;
        }
        /// <summary>
        /// Returns a colour without storing it. The parent folder's id is used when one exists,
        /// otherwise the node's own id. It is checked against NodeId_1 to NodeId_5 in order: a
        /// parent equal to NodeId_3 gives ColorForNode_3, and no match gives appBarColor.
        /// </summary>
        private Color SetNavBarColor(string nodeId)
        {
            var folder = _contentRepository.GetParentFolderForNodeId(nodeId);
            if (folder != null)
            {
                nodeId = folder.Id;
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_1"])
            {
                return (Color)Application.Current.Resources["ColorForNode_1"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_2"])
            {
                return (Color)Application.Current.Resources["ColorForNode_2"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_3"])
            {
                return (Color)Application.Current.Resources["ColorForNode_3"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_4"])
            {
                return (Color)Application.Current.Resources["ColorForNode_4"];
            }
            if (nodeId == (string)Application.Current.Resources["NodeId_5"])
            {
                return (Color)Application.Current.Resources["ColorForNode_5"];
            }
            return (Color)Application.Current.Resources["appBarColor"];
        }
        /// <summary>
        /// Checks two stages for a node. A user who is not logged in is sent to the login page. A
        /// logged-in user without rights sees an alert. Only a user who passes both stages gets
        /// true. Each call builds its own AuthService.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            var authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            var isUserAuthenticated = await authService.IsUserAuthenticatedToViewContent(nodeId);
            if (!isUserAuthenticated)
            {
                await _navigationService.NavigateAsync("LoginPage");
                return false;
            }
            var isUserAuthorized = await authService.IsUserAuthorizedToViewContent(nodeId);
            if (!isUserAuthorized)
            {
                await _dialogService.DisplayAlertAsync("Not authorized", "You don't have permission to see this content", "OK");
                return false;
            }
            return true;
        }
        #endregion
    }
}
