/*
 * Builds an accordion-style view for one content folder: a tappable cover image with a download
 * progress bar and, once the folder is downloaded, a title block and a scrollable menu of
 * collapsible groups and plain rows. LoadSelf drives the flow. It reads the widget record and
 * folder from the repository and builds the cover section, which also creates the tap handler. It
 * then either adds the menu or starts a download through that same handler. Download progress
 * arrives as a Prism event that animates the shared ProgressBar, and taps leave the widget only as
 * published navigation and item events. The download attempt count lives in
 * Application.Current.Properties, so every instance reads and writes the same value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using BRINOFEN.Base.Messages;
using Prism.Events;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Services;
using Newtonsoft.Json;
using BRINOFEN.Base.Infrastructure;
using FFImageLoading.Forms;
using BRINOFEN.Base.CustomRenderers;
using Prism.Navigation;
using Prism.Services;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// Authorization is handed to a fresh AuthService per call, while the layout state is filled in
    /// by LoadSelf in a fixed order: properties, cover section, then title and menu.
    /// </summary>
    public class AccordionWidgetBase : WidgetBase, IAuthorizableContent
    {
        #region Constructors and injections
        /// <summary>
        /// Supplies the widget record, folder, images, child nodes and the downloaded flag that
        /// every builder below reads.
        /// </summary>
        protected Repository _contentRepository;
        /// <summary>
        /// Carries the incoming download progress and all outgoing navigation and item-tap
        /// messages.
        /// </summary>
        protected IEventAggregator _eventAggregator;
        private UISettings _uiSettings;

        private StringsManager _stringsManager;

        private INavigationService _navigationService;

        private readonly IPageDialogService _dialogService;

        private readonly IErrorLog _errorLog;


        /// <summary>
        /// Creates the progress bar and downloading label before subscribing to progress, so both
        /// exist for the widget's whole life. BuildCoverAndProgressSection later places these same
        /// instances into the layout.
        /// </summary>
        public AccordionWidgetBase(IEventAggregator eventAggregator,
            Repository contentRepository,
            StringsManager stringsManager,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IErrorLog errorLog)
        {
            _contentRepository = contentRepository;

            _eventAggregator = eventAggregator;

            _stringsManager = stringsManager;
            _navigationService = navigationService;

            // Instantiate properties
            _uiSettings = new UISettings();
            _dialogService = dialogService;
            _errorLog = errorLog;
            InstantiateUIComponents();
            SubscribeEvents();
        }
        #endregion

        #region Widget's private information

        /// <summary>
        /// Node id of the child row that received the iPhone bottom margin. Group tap handlers
        /// compare against it to decide which group carries the extra 50 units. It stays empty when
        /// no row got the margin.
        /// </summary>
        protected string lastNodeId = string.Empty;

        /// <summary>
        /// Set by BuildCoverAndProgressSection and also invoked directly by TriggerIssueDownload,
        /// so the cover section must be built before any automatic download starts.
        /// </summary>
        private EventHandler ImageTappedHandler;

        #endregion
        #region UI Components
        public ProgressBar ProgressBar { get; set; }

        protected Label downloadingMessage;

        protected List<BRINOFEN.Base.Structure> contentNodes = new List<BRINOFEN.Base.Structure>();
        protected StackLayout contentMenu;
        protected Folder contentFolder;
        protected WidgetSettings widgetSettings;

        protected bool isLastGroup = false;

        /// <summary>
        /// Extra height, 0 or 50, added to the expand animation of the group that holds the last
        /// iPhone row. It is set while the menu is built.
        /// </summary>
        protected double lastItemHeightiPhoneCompensate = 0d;

        #endregion


        #region Abstract implementations

        /// <summary>
        /// Load self implementation.
        /// It load the previous widget, it sets the UI components and defines layout
        /// </summary>
        /// <returns>The self.</returns>
        public override View LoadSelf()
        {

            // If the widget record or its folder cannot be found, an empty layout is returned
            // instead of a partial view.
            if (!TryLoadWidgetProperties())
                return new StackLayout();

            // Section for Cover image and Progress bar
            StackLayout contentContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Building the cover section also assigns ImageTappedHandler, which
            // TriggerIssueDownload below invokes.
            StackLayout coverAndProgressSection = BuildCoverAndProgressSection();
            contentContainer.Children.Add(coverAndProgressSection);

            // The title and menu appear only for a folder that is already downloaded; otherwise
            // the view holds just the cover and progress bar while a download is attempted.
            if (contentFolder.IsDownloaded)
            {

                // Menu title section (Static title border box with parent folder title)
                StackLayout titleSection = BuildTitleSection();
                contentContainer.Children.Add(titleSection);



                // Section for issue's grouping and sections
                ScrollView scrollView = new ScrollView()
                {
                    Content = BuildConentMenu()
                };
                contentContainer.Children.Add(scrollView);
            }
            else
            {
                // Starts a download as if the cover had been tapped, subject to the attempt limit.
                TriggerIssueDownload();
            }
            return contentContainer;
        }
        private void InstantiateUIComponents()
        {
            ProgressBar = new ProgressBar
            {
                IsVisible = false,

            };
            downloadingMessage = new Label
            {
                Text = "Downloading...",
                TextColor = Color.Black,
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 20),
            };
        }
        SubscriptionToken progressBarSubscriptionToken;
        /// <summary>
        /// The progress token is kept so the subscription can be removed by Cleanup or once
        /// progress reaches 1. Publishing UnsubscribeEvents runs Cleanup.
        /// </summary>
        private void SubscribeEvents()
        {
            progressBarSubscriptionToken = _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Subscribe(UpdateDownloadProgress);
            _eventAggregator.GetEvent<UnsubscribeEvents>().Subscribe(Cleanup);
        }
        /// <summary>
        /// Removes only the progress subscription.
        /// </summary>
        public override void Cleanup()
        {
            _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Unsubscribe(progressBarSubscriptionToken);
        }


        /// <summary>
        /// Creates a new AuthService for each call and returns its result. The cover tap handler
        /// awaits this before downloading and stops when it is false.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            AuthService authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            return await authService.HandleUserAuthorizationAsync(nodeId);
        }

        #endregion


        /// <summary>
        /// Fills contentFolder and widgetSettings, which every builder reads, and returns false
        /// when the widget or its folder is missing.
        /// </summary>
        private bool TryLoadWidgetProperties()
        {
            // Load widget
            Widget widget = _contentRepository.GetWidgetById(this.Id);
            if (widget == null)
            {
                // Expected widget is missing
                return false;
            }

            // Load main content folder to show
            contentFolder = _contentRepository.GetFolderByQuery(widget.DataQuery.Replace("[NODE_ID]", "'" + ParentNodeId?.Replace("'", "''") + "'"));
            // The folder query is the widget's DataQuery with [NODE_ID] replaced by ParentNodeId
            // in single quotes, with each inner quote doubled: a parent id of ab'c becomes
            // 'ab''c'. A null ParentNodeId yields ''.
            if (contentFolder == null)
            {
                return false;
            }

            // Load Widget settings from widget's style properties
            widgetSettings = JsonConvert.DeserializeObject<WidgetSettings>(widget.StyleProperties);

            // widgetSettings is deserialized from the widget's StyleProperties JSON and supplies
            // the underline, group title and child title colors used later.
            return true;
        }

        /// <summary>
        /// Allows at most three automatic attempts. The count starts at 0 if absent; the tap
        /// handler adds 1 for each unfinished download and resets it to 0 on success. Example:
        /// after failed attempts the count reads 1, 2, 3. On the fourth load the check 3 &lt; 3
        /// fails, the error text is shown, and the count returns to 0, so the next load tries
        /// again.
        /// </summary>
        private void TriggerIssueDownload()
        {
            // Creating the key here also gives the tap handler a stored int to cast and increment.
            if (!Application.Current.Properties.ContainsKey("DownloadAttemptsCount"))
                Application.Current.Properties["DownloadAttemptsCount"] = 0;
            if ((int)Application.Current.Properties["DownloadAttemptsCount"] < 3)
            {
                // Sender and args are null; the handler uses neither.
                ImageTappedHandler.Invoke(null, null);
            }
            else
            {
                // Past the limit no download starts, and the downloading label is reused to show
                // the error text.
                downloadingMessage.IsVisible = true;
                downloadingMessage.Text = "There was a problem downloading this issue. Please try again later.";

                Application.Current.Properties["DownloadAttemptsCount"] = 0;
            }
        }

        /// <summary>
        /// Publishes one message to both the content menu and the carousel navigation events,
        /// carrying the folder's id and name.
        /// </summary>
        private void DoTemplateItemTapped(string id, string title)
        {
            ContentNavigationMessage message = new ContentNavigationMessage()
            {
                NodeId = id,
                NodeTitle = title
            };
            _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(message);
            _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(message);
        }

        #region ProgressBar
        // Update progress bar
        private void UpdateDownloadProgress(double downloadProgress)
        {
            // Each value animates the bar linearly over 3 seconds. At exactly 1 the widget stops
            // listening for progress. Any exception thrown while updating is caught and ignored.
            try
            {
                if (ProgressBar != null)
                {
                    ProgressBar.ProgressTo(downloadProgress, 3000, Easing.Linear);
                    if (downloadProgress == 1)
                    {
                        _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Unsubscribe(progressBarSubscriptionToken);
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion
        // Apply different background colors according to selected nodeId
        private Color SetBackgroundColor(string nodeId)
        {
            // A node that sits inside a folder is judged by its parent folder's id. The id is
            // matched against the resources NodeId_1 to NodeId_5, returning the paired
            // ColorForNode color, or white when none match.
            Folder parent = _contentRepository.GetParentFolderForNodeId(nodeId);
            if (parent != null)
            {
                nodeId = parent.Id;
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

            return Color.White;
        }



        #region General Layout

        // Cover image and download progress bar section
        private StackLayout BuildCoverAndProgressSection()
        {
            // Content Container

            StackLayout coverAndProgressSection = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["accordionCoverImageStyle"]
            };



            // Make Image (Cover Template)
            BRINOFEN.Base.Models.Structure.Image img = _contentRepository.GetImageById(contentFolder.ImageId);
            // The cover uses the folder's image record. DownsampleToViewSize has FFImageLoading
            // decode the image at its displayed size.
            CachedImage imgCover = new CachedImage()
            {
                DownsampleToViewSize = true,
                Source = ImageHandler.GetImageLocation(img.Location),
                Aspect = Aspect.AspectFill,
            };



            // Attach tap action to cover image
            TapGestureRecognizer imgTapGestureRecognizer = new TapGestureRecognizer(); ;
            // The handler first detaches itself from the recognizer, so taps during the awaited
            // authorization or download start no second run. It is attached again where
            // authorization is refused and when the run ends.
            ImageTappedHandler = async (s, e) =>
            {
                imgTapGestureRecognizer.Tapped -= ImageTappedHandler;
                if (!contentFolder.IsDownloaded)
                {
                    // The attempt is counted before authorization, so a refused authorization
                    // still uses up one of the three automatic attempts.
                    Application.Current.Properties["DownloadAttemptsCount"] = (int)Application.Current.Properties["DownloadAttemptsCount"] + 1;

                    // Check User Authorization over issue to donwload
                    if (!await HandleUserAuthorizationAsync(contentFolder.Id))
                    {
                        //reattach
                        imgTapGestureRecognizer.Tapped += ImageTappedHandler;
                        return;
                    }

                    // Make progress bar and starting download message visible
                    if (ProgressBar != null)
                    {
                        ProgressBar.IsVisible = true;
                        downloadingMessage.IsVisible = true;
                    }


                    // Start Download
                    IAnalytics analytics = DependencyService.Get<IAnalytics>();
                    // GetContent is awaited, so the bar and label stay visible until it returns.
                    ContentManager contentManager = new ContentManager(_contentRepository,
                        _eventAggregator, analytics, _dialogService, _errorLog);
                    await contentManager.GetContent(contentFolder.Id);

                    // Make progress bar and starting download message invisible
                    if (ProgressBar != null)
                    {
                        ProgressBar.IsVisible = false;
                        downloadingMessage.IsVisible = false;
                    }

                    // Reset download count
                    if (_contentRepository.GetFolderIsDownloaded(contentFolder.Id))
                    {
                        // The count resets only when the repository confirms the folder is
                        // downloaded. A failed download leaves the count raised for
                        // TriggerIssueDownload's limit.
                        Application.Current.Properties["DownloadAttemptsCount"] = 0;
                    }
                }

                // Navigate to issue's content
                DoTemplateItemTapped(contentFolder.Id, contentFolder.Name);

                // Flush progress bar
                _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0);
                // Navigation and the 0 progress value are published whether or not the download
                // succeeded. The handler is reattached only after both.
                imgTapGestureRecognizer.Tapped += ImageTappedHandler;
            };
            // The same recognizer is attached to both the cover and the overlay icon, so detaching
            // the handler once disables taps on both.
            imgTapGestureRecognizer.Tapped += ImageTappedHandler;
            imgCover.GestureRecognizers.Add(imgTapGestureRecognizer);

            // The overlay icon shows only when the useOverlayOnAccordionTemplate resource is true
            // and the folder is not yet downloaded.
            Image imgArrowOverlay = new Image()
            {
                Opacity = .5,
                Source = (string)Application.Current.Resources["accordionCoverDownloadOverlayIcon"],
                Aspect = Aspect.Fill,
                IsVisible = (bool)Application.Current.Resources["useOverlayOnAccordionTemplate"] && !contentFolder.IsDownloaded
            };
            imgArrowOverlay.GestureRecognizers.Add(imgTapGestureRecognizer);



            RelativeLayout imgCoverContainer = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The cover fills the container width, and its height is that width times
            // accordionCoveImageAspect. With a width of 400 and an aspect of 0.75, it is 300 tall.
            imgCoverContainer.Children.Add(imgCover,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * (double)Application.Current.Resources["accordionCoveImageAspect"];
                }));

            // overlaySize is written by the X constraint and read by the Y, width and height
            // constraints, so those depend on X running first. Example: a cover width of 400 gives
            // a size of 112, placing the overlay at x 288 and y equal to the cover height minus
            // 112, in the bottom-right corner.
            double overlaySize = 0;
            imgCoverContainer.Children.Add(imgArrowOverlay,
                Constraint.RelativeToView(imgCover, (parent, view) =>
                {
                    overlaySize = view.Width * 0.28;
                    return view.Width - overlaySize;
                }),
                Constraint.RelativeToView(imgCover, (parent, view) =>
                {
                    return view.Height - overlaySize;
                }),
                Constraint.RelativeToView(imgCover, (parent, view) =>
                {
                    return overlaySize;
                }),
                Constraint.RelativeToView(imgCover, (parent, view) =>
                {
                    return overlaySize;
                }));


            // Add Download progress bar and text
            coverAndProgressSection.Children.Add(imgCoverContainer);
            // These are the same ProgressBar and label instances created in the constructor and
            // updated by progress events and the tap handler.
            coverAndProgressSection.Children.Add(ProgressBar);
            coverAndProgressSection.Children.Add(downloadingMessage);

            return coverAndProgressSection;
        }

        // Title section
        private StackLayout BuildTitleSection()
        {
            // Container
            StackLayout titleSection = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["AccordionTitleStackStyle"],
                BackgroundColor = SetBackgroundColor(contentFolder.Id)
            };

            Label labelStaticTitle = new Label() { Style = (Style)Application.Current.Resources["AccordionStaticTitleStyle"] };

            BoxView boxButtom = new BoxView()
            {
                HeightRequest = 2,
                Color = Color.FromHex(widgetSettings.StaticTitleUderlineColor),
                WidthRequest = 300,
            };

            Label labelCategoryTitle = new Label()
            {
                Text = contentFolder.Name,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)Application.Current.Resources["AccordionParentTitleStyle"]
            };

            Label labelCategorySubTitle = new Label()
            {
                Text = contentFolder.Subtitle,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)Application.Current.Resources["AccordionParentSubTitleStyle"]
            };

            titleSection.Children.Add(labelStaticTitle);
            titleSection.Children.Add(labelCategoryTitle);
            titleSection.Children.Add(labelCategorySubTitle);

            return titleSection;
        }


        // Accordion content's menu
        public virtual StackLayout BuildConentMenu()
        {
            // Loads the direct children of ParentNodeId, then fills each NodeName with a second
            // lookup by id and table. The name drives both advert filtering and the displayed
            // text.
            contentNodes = _contentRepository.GetChildrenNodeIdAndTableName(ParentNodeId);

            foreach (BRINOFEN.Base.Structure node in contentNodes)
            {
                node.NodeName = _contentRepository.GetNodeNameByIdAndTableName(node.NodeId, node.TableName);
            }

            // Generate scrollsection inner container
            StackLayout contentMenu = new StackLayout()
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            // groupNameIndex restarts at 0 once it reaches GroupingColors.Count; with three colors
            // it runs 0, 1, 2, 0. Both groups and plain rows advance it.
            int groupNameIndex = 0;

            // i is the 1-based position in contentNodes, including adverts that are skipped. A
            // group gets the iPhone margin only when it is the very last node.
            int i = 0;
            bool compensateiOSButtomMargin = false;
            foreach (BRINOFEN.Base.Structure node in contentNodes)
            {
                i++;

                // Folders become collapsible groups and other nodes become plain rows. A folder
                // whose name contains "ad |" in any letter case falls to the else branch, where it
                // is skipped.
                if (node.TableName == "Folder" && !node.NodeName.ToLower().Contains("ad |"))
                {
                    // Check groupings color setting, if exceds, repeat set
                    if (groupNameIndex >= widgetSettings.GroupingColors.Count())
                    {
                        groupNameIndex = 0;
                    }


                    // Group container background color
                    var accordionTitleStackColor = MXGlobalInfo.GetInstance().GetHEXColorForNodeName(node.NodeName);

                    // Make group container
                    StackLayout groupContainer = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = accordionTitleStackColor,
                        HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 60
                    };

                    // On iPhone only, the last node gets a 50-unit bottom margin when it is a
                    // group. compensateiOSButtomMargin then lets that group's last child take the
                    // margin as well.
                    if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS && i == contentNodes.Count)
                    {
                        // Denote that last item is from group to apply margit to items container  if needded
                        groupContainer.Margin = new Thickness(0, 0, 0, 50);
                        compensateiOSButtomMargin = true;

                        lastItemHeightiPhoneCompensate = 50;
                    }

                    // Set Items container (after group title)
                    StackLayout itemsContainer = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand, Spacing = 0 };

                    // Set group title
                    Label groupTitleLbl = new Label
                    {
                        Text = (bool)Application.Current.Resources["CapitaliseTitles"] ? node.NodeName.ToUpper() : node.NodeName,
                        TextColor = Color.FromHex(widgetSettings.GroupingTitleColor),
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Start,
                        Margin = new Thickness(Device.Idiom == TargetIdiom.Tablet ? 40 : 20, 0),
                        Style = (Style)Application.Current.Resources["AccordionGroupTitleStyle"]
                    };

                    // Chevron icon
                    Image arrow = new Image
                    {
                        Source = MXConstants.AccordionCollapsedGroupIcon,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 32 : 32,
                    };

                    // Set item tap actions
                    groupContainer.Children.Add(groupTitleLbl);
                    groupContainer.Children.Add(arrow);
                    contentMenu.Children.Add(groupContainer);

                    // Get data for inside itmes
                    List<BRINOFEN.Base.Structure> childItems = new List<BRINOFEN.Base.Structure>();
                    // With SupportFlatPlan, children keep repository order; otherwise they are
                    // sorted newest published first. The id is lowercased before the lookup.
                    if ((bool)Application.Current.Resources["SupportFlatPlan"])
                    {
                        childItems = _contentRepository.GetMenuChildItems(node.NodeId.ToLower())
                            ?.ToList();
                    }
                    else
                    {
                        childItems = _contentRepository.GetMenuChildItems(node.NodeId.ToLower())
                            ?.OrderByDescending(x => x.NodePublishedDateTime)
                            .ToList();
                    }

                    // childCounter also counts advert children that are skipped. If the last child is an
                    // advert, no row gets the iPhone bottom margin.
                    int childCounter = 0;
                    // Once set, no separator is added after the row that carries the 50-unit
                    // margin.
                    bool lastGroupItem = false;

                    foreach (BRINOFEN.Base.Structure child in childItems)
                    {
                        childCounter++;
                        // Empty advert folder mimicry
                        if (child.NodeName.ToLower().Contains("ad |"))
                            continue;

                        // Make container
                        StackLayout childContent = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 50,
                        };
                        // Each row's handler captures its own child, so a tap publishes that
                        // child's NodeId on MenuItemTappedEvent.
                        TapGestureRecognizer chidTapGestureRecognizer = new TapGestureRecognizer();
                        chidTapGestureRecognizer.Tapped += (s, e) =>
                        {
                            ItemTappedMessage message = new ItemTappedMessage()
                            {
                                NodeId = child.NodeId
                            };
                            _eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(message);
                        };
                        childContent.GestureRecognizers.Add(chidTapGestureRecognizer);

                        // Text content
                        ConstrainedLabel labelTitle = new ConstrainedLabel
                        {
                            MaxLines = 2,
                            Text = child.NodeName,
                            FontSize = Device.Idiom == TargetIdiom.Tablet ? 22 : 16,
                            TextColor = Color.FromHex(widgetSettings.ChildItemTitleColor),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            Margin = new Thickness(Device.Idiom == TargetIdiom.Tablet ? 80 : 30, 0, 10, 0),
                        };
                        // Chevron icon
                        Image childItemArrow = new Image
                        {
                            Source = MXConstants.AccordionItemIcon,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 32 : 32,
                        };
                        // Check if is last item
                        if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS && childCounter == childItems.Count && compensateiOSButtomMargin)
                        {
                            lastNodeId = child.NodeId;

                            childContent.Margin = new Thickness(0, 0, 0, 50);
                            lastGroupItem = true;
                        }

                        // Article Label
                        childContent.Children.Add(labelTitle);
                        childContent.Children.Add(childItemArrow);

                        itemsContainer.Children.Add(childContent);


                        if (!lastGroupItem)
                        {
                            // Bottom line seperator
                            var childSeparatorLine = new BoxView()
                            {
                                HeightRequest = 1,
                                Color = Color.LightGray,
                            };

                            itemsContainer.Children.Add(childSeparatorLine);
                        }
                    }

                    // Tap action on group part will trigger contents un/show
                    TapGestureRecognizer gesturesRecognizer = new TapGestureRecognizer();
                    // The sender is the group header that owns this recognizer, so sl is that
                    // header.
                    gesturesRecognizer.Tapped += (s, e) =>
                    {
                        StackLayout sl = ((StackLayout)s);

                        // Visible items mean this tap collapses the group: restore the collapsed
                        // icon, move the 50-unit margin back to the header if this group holds the
                        // last iPhone row, then animate the height down.
                        if (itemsContainer.IsVisible)
                        {
                            arrow.Source = MXConstants.AccordionCollapsedGroupIcon;


                            // Denote if last group item to apply margit to items container  if needded
                            if (childItems.Any(x => x.NodeId == lastNodeId))
                            {
                                sl.Margin = new Thickness(0, 0, 0, 50);
                            }

                            // The collapse runs from count × (row height + separator) down to 0.
                            // Example: 6 children on a phone animate from 306 to 0 over 180 ms in
                            // 16 ms frames.
                            Animation animation = new Animation(v => itemsContainer.HeightRequest = v, (childItems.Count) * ((Device.Idiom == TargetIdiom.Tablet ? 100 : 50) + 1), 0, null, null);

                            // Each group animates on its own items container, so a new tap on a
                            // group replaces only that group's animation still running. The
                            // finished callback is what actually hides the items.
                            itemsContainer.Animate("SimpleAnimation", animation, 16, 180, Easing.Linear, (v, c) => itemsContainer.IsVisible = false, () => false);
                        }
                        else
                        {
                            // Expanding removes the header's 50-unit margin, because the expand
                            // target then adds lastItemHeightiPhoneCompensate to the items'
                            // height. Example: 6 children in the last iPhone group grow from 0 to
                            // 356.
                            arrow.Source = MXConstants.AccordionExpanedGroupIcon;

                            if (sl.Margin.Bottom == 50)
                            {
                                sl.Margin = new Thickness(0);
                            }
                            // Starting from height 0 before the container becomes visible keeps it
                            // from flashing at full height before the animation runs.
                            itemsContainer.HeightRequest = 0;
                            itemsContainer.IsVisible = true;

                            // Only the group holding the last item makes room for its margin.
                            Animation animation = new Animation(v => itemsContainer.HeightRequest = v, 0, (childItems.Any(x => x.NodeId == lastNodeId) ? lastItemHeightiPhoneCompensate : 0) + (childItems.Count) * ((Device.Idiom == TargetIdiom.Tablet ? 100 : 50) + 1), null, null);

                            // The finished callback sets IsVisible to true again, and the repeat
                            // callback returns false, so the animation runs once.
                            itemsContainer.Animate("SimpleAnimation", animation, 16, 180, Easing.Linear, (v, c) => itemsContainer.IsVisible = true, () => false);
                        }
                    };
                    groupContainer.GestureRecognizers.Add(gesturesRecognizer);

                    // Bottom line seperator
                    BoxView separatorLine = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["AccordionOuterBoxLineSeparatorStyle"],
                        HeightRequest = 1,
                        Color = (Color)Application.Current.Resources["accordionItemsLineSeparatorColor"]
                    };

                    contentMenu.Children.Add(groupContainer);
                    contentMenu.Children.Add(separatorLine);
                    // Every group starts collapsed, so its first tap expands it.
                    itemsContainer.IsVisible = false;
                    contentMenu.Children.Add(itemsContainer);


                    groupNameIndex++;
                }
                else
                {
                    // Empty advert folder mimicry
                    if (node.NodeName.ToLower().Contains("ad |"))
                        continue;

                    // Make container
                    StackLayout nodeContainer = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 50,
                    };
                    // Plain rows publish their own NodeId just as child rows do, but sit at a
                    // smaller left indent: 40 or 20 units against 80 or 30.
                    TapGestureRecognizer nodeTapGestureRecognizer = new TapGestureRecognizer();
                    nodeTapGestureRecognizer.Tapped += (s, e) =>
                    {
                        ItemTappedMessage message = new ItemTappedMessage()
                        {
                            NodeId = node.NodeId
                        };
                        _eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(message);
                    };
                    nodeContainer.GestureRecognizers.Add(nodeTapGestureRecognizer);

                    // Text content
                    ConstrainedLabel labelText = new ConstrainedLabel
                    {
                        MaxLines = 2,
                        Text = node.NodeName,
                        FontSize = Device.Idiom == TargetIdiom.Tablet ? 22 : 16,
                        TextColor = Color.FromHex(widgetSettings.ChildItemTitleColor),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(Device.Idiom == TargetIdiom.Tablet ? 40 : 20, 0, 10, 0),
                    };
                    // Chevron icon
                    Image arrow = new Image
                    {
                        Source = MXConstants.AccordionItemIcon,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 32 : 32,
                    };

                    nodeContainer.Children.Add(labelText);
                    nodeContainer.Children.Add(arrow);

                    contentMenu.Children.Add(nodeContainer);

                    // Bottom line seperator
                    BoxView separatorLine = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["AccordionOuterBoxLineSeparatorStyle"],
                        HeightRequest = 1,
                        Color = (Color)Application.Current.Resources["accordionItemsLineSeparatorColor"]

                    };
                    // Each plain row is followed by the same full-width separator style used under
                    // group headers.
                    contentMenu.Children.Add(separatorLine);


                    groupNameIndex++;
                }
            }

            // LoadSelf wraps the returned layout in a ScrollView.
            return contentMenu;
        }
        #endregion
    }
}
