/*
 * Builds a full-width hero widget for one content folder. LoadSelf looks up the widget record by
 * Id, resolves the folder that its data query points to, and lays out a cover image, a download
 * badge, a progress bar and titles, using tablet or phone styles from the application resource
 * dictionary. Tapping the cover downloads the folder if it is not yet on the device, after a
 * network check and an authorization check through AuthService, and then publishes a navigation
 * event for the folder. Download progress reaches the bar through the CurrentDownloadProgressEvent
 * subscription made in the constructor. Most text, styling and behaviour switches come from
 * Application.Current.Resources entries, which are read by key and cast without checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Models.Enums;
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
    /// Widget whose view is built on demand by LoadSelf. PropertyChanged is raised only by the
    /// DownloadProgess setter.
    /// </summary>
    public class HeroFullWidth : WidgetBase, INotifyPropertyChanged, IAuthorizableContent
    {
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;
        private Repository _contentRepository;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Kept in a field so the tap lambda can remove and re-add itself by reference. Each
        /// LoadSelf call replaces it with a new lambda bound to that call's folder and recognizer.
        /// </summary>
        private EventHandler ImageTappedHandler;
        private INavigationService _navigationService;
        /// <summary>
        /// One bar per widget, shared by the tap handler, UpdateDownloadProgress and whichever
        /// layout branch LoadSelf builds. It starts hidden and is shown only while a download is
        /// awaited.
        /// </summary>
        private ProgressBar progressBar = new ProgressBar { IsVisible = false };
        private double _downloadProgess;
        private readonly StringsManager _stringsManager;

        public HeroFullWidth(IEventAggregator eventAggregator, Repository contentRepository,
            StringsManager stringsManager, INavigationService navigationService, IPageDialogService dialogService, IErrorLog errorLog)
        {
            this._eventAggregator = eventAggregator;
            this._contentRepository = contentRepository;
            this._stringsManager = stringsManager;
            this._navigationService = navigationService;
            this._dialogService = dialogService;
            this._errorLog = errorLog;
            // Subscribing here, not in LoadSelf, means progress events are handled from
            // construction on, whether or not a view has been built yet.
            SubscribeEvents();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShowProgressBar { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the new value equals
        /// the old one.
        /// </summary>
        public double DownloadProgess
        {
            get => _downloadProgess;
            set
            {
                _downloadProgess = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(DownloadProgess)));
                }
            }
        }

        private void SubscribeEvents()
        {
            // Every CurrentDownloadProgressEvent animates this widget's bar, whichever download
            // published it. The tap handler publishes 0 after navigating, which animates the bar
            // back to empty.
            _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Subscribe(UpdateDownloadProgress);
        }

        public override View LoadSelf()
        {
            StackLayout layout = new StackLayout();
            // When the repository or Id is missing, or later when the widget record or folder
            // cannot be found, LoadSelf returns this empty StackLayout instead of null, so callers
            // always receive a view.
            if (_contentRepository == null || string.IsNullOrEmpty(Id))
            {
                return layout;
            }

            Widget widgetData = _contentRepository.GetWidgetById(Id);
            if (widgetData == null)
            {
                return layout;
            }

            // The height constraint lambdas capture this variable and read it at layout time. By
            // then one branch has set it from the tablet or phone resource. Example: a parent 400
            // wide with a multiplier of 0.5 gives an image 200 high.
            double multiplier = 0;

            Frame parentFrame = new Frame
            {
                Padding = new Thickness(0)
            };
            parentFrame.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroOuterFrame"];

            StackLayout parentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            CachedImage templateImage = new FFImageLoading.Forms.CachedImage
            {
                DownsampleToViewSize = true,
                RetryCount = 3,
                RetryDelay = 200,
                LoadingPlaceholder = "cover_placeholder.png",
            };
            // When the resource flag is set, the image is cropped to a 3:1 ratio on tablets and
            // 2:1 on phones, with zero offsets and a zoom factor of 1.
            if ((bool)Xamarin.Forms.Application.Current.Resources["heroWidgetShouldCropImage"])
            {
                List<ITransformation> transformations = new List<ITransformation> {
                    new CropTransformation {
                        XOffset = 0,
                        YOffset = 0,
                        CropWidthRatio = Device.Idiom == TargetIdiom.Tablet ? 3: 2,
                        CropHeightRatio = 1,
                        ZoomFactor = 1
                        }
                    };
                templateImage.Transformations = transformations;
            }

            RelativeLayout relativeLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout titleGroup = new StackLayout();

            Label heroStaticTitle = new Label();
            BoxView heroUnderline = new BoxView();
            ConstrainedLabel heroTitle = new ConstrainedLabel();
            ConstrainedLabel heroSubtitle = new ConstrainedLabel();

            // The widget's StyleProperties JSON supplies the static title text and the hex colours
            // read further down. A null result would make those later property reads throw.
            HeroFullWidthSettings heroItemSettings = JsonConvert.DeserializeObject<HeroFullWidthSettings>(widgetData.StyleProperties);


            // The [NODE_ID] placeholder in the widget's data query is replaced by ParentNodeId in
            // single quotes, with each quote inside it doubled. Example: O'Neil becomes 'O''Neil'.
            // A null ParentNodeId becomes ''.
            Folder issueFolder = _contentRepository.GetFolderByQuery(widgetData.DataQuery.Replace("[NODE_ID]", "'" + ParentNodeId?.Replace("'", "''") + "'"));
            if (issueFolder == null)
            {
                return layout;
            }
            // The parent title shows the folder name, upper-cased when the resource flag is set,
            // and is coloured per folder id by MXGlobalInfo.
            ConstrainedLabel parentTitle = new ConstrainedLabel
            {
                Text = (bool)Xamarin.Forms.Application.Current.Resources["CapitalizeHeroItemParentTitle"] ? issueFolder.Name.ToUpper() : issueFolder.Name,
                TextColor = MXGlobalInfo.GetInstance().GetColorForNodeId(issueFolder.Id, false)
            };

            Base.Models.Structure.Image parentImage = new Base.Models.Structure.Image();

            ContentPublishingType folderContentPublishingType;
            // Enum.Parse is case-sensitive and throws on a null, empty or unknown name. Every such
            // failure falls back to GetFallbackFolderType.
            try
            {
                folderContentPublishingType = (ContentPublishingType)Enum.Parse(typeof(ContentPublishingType), issueFolder.ContentPublishingType);
            }
            catch (Exception)
            {
                folderContentPublishingType = GetFallbackFolderType();
            }
            // Issue-based folders use their own ImageId for the cover. Every other type asks the
            // repository for a continuous-publishing cover id. Either lookup may leave parentImage
            // null, which is why the image source below reads it with ?.
            if (folderContentPublishingType == ContentPublishingType.IssueBased || folderContentPublishingType == ContentPublishingType.IssueBasedTOC)
            {
                parentImage = _contentRepository.GetImageById(issueFolder?.ImageId);
            }
            else
            {
                var cpContentcoverId = _contentRepository.GetCoverImageIdForContinuousPublishing(issueFolder.Id);
                parentImage = _contentRepository.GetImageById(cpContentcoverId);
            }
            
            var tapGestureRecognizer = new TapGestureRecognizer();
            ImageTappedHandler = async (sender, e) =>
            {
                // The handler detaches itself before any await, so repeated taps on the image,
                // cover layout or overlay cannot start a second download. It is re-attached when
                // the run ends, offline or with authorization refused too.
                tapGestureRecognizer.Tapped -= ImageTappedHandler;

                // A folder that is already downloaded skips the network and authorization checks
                // and goes straight to navigation.
                if (!issueFolder.IsDownloaded)
                {
                    if (!NetworkService.CheckNetworkStatus())
                    {
                        tapGestureRecognizer.Tapped += ImageTappedHandler;
                        await _dialogService.DisplayAlertAsync("No Connection", "Please connect to the internet in order to download this issue", "OK");
                        return;
                    }
                    bool shouldProceed = await HandleUserAuthorizationAsync(issueFolder.Id);
                    if (!shouldProceed)
                    {
                        tapGestureRecognizer.Tapped += ImageTappedHandler;
                        return;
                    }
                    // The bar is shown only while GetContent is awaited. Progress published during
                    // that wait moves it through UpdateDownloadProgress.
                    progressBar.IsVisible = true;
                    IAnalytics analyticsService =
                           DependencyService.Get<IAnalytics>();
                    // A new ContentManager is created on each tap that needs a download. The
                    // analytics service is resolved from DependencyService at that moment.
                    ContentManager contentManager = new ContentManager(_contentRepository, _eventAggregator, analyticsService, _dialogService, _errorLog);
                    await contentManager.GetContent(issueFolder.Id);
                    progressBar.IsVisible = false;
                }
                DoTemplateItemTapped(issueFolder.Id, issueFolder.Name);
                // Publishing 0 after navigation returns every subscribed bar to empty, including
                // this widget's own bar.
                _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0);
                tapGestureRecognizer.Tapped += ImageTappedHandler;
                return;
            };
            
            tapGestureRecognizer.Tapped += ImageTappedHandler;
           
            templateImage.Source = ImageHandler.GetImageLocation(parentImage?.Location);

            // The same recognizer is attached to the image, the cover layout and the overlay.
            // Detaching the handler once therefore disables taps on all three.
            templateImage.GestureRecognizers.Add(tapGestureRecognizer);
            parentLayout.GestureRecognizers.Add(tapGestureRecognizer);

            // The badge's visibility is set only here, from IsDownloaded at build time. A download
            // finished later leaves it showing until the view is rebuilt.
            var downloadOverlay = new Image { Source = "download_overlay.png", Aspect = Aspect.AspectFit, IsVisible = !issueFolder.IsDownloaded };
            downloadOverlay.GestureRecognizers.Add(tapGestureRecognizer);

            heroStaticTitle.Text = heroItemSettings.StaticTitleText;
            heroStaticTitle.TextColor = Xamarin.Forms.Color.FromHex(heroItemSettings.StaticTitleColor);
            heroUnderline.BackgroundColor = Xamarin.Forms.Color.FromHex(heroItemSettings.StaticTitleUderlineColor);
            // The folder name is the default title and the folder subtitle the default subtitle.
            // The two resource-driven blocks below may overwrite both.
            heroTitle.Text = (bool)Xamarin.Forms.Application.Current.Resources["CapitalizeHeroItemTitle"] ? issueFolder.Name.ToUpper() : issueFolder.Name;
            heroTitle.TextColor = Xamarin.Forms.Color.FromHex(heroItemSettings.FolderTitleColor);
            heroSubtitle.Text = issueFolder.Subtitle;

            // Only apps whose AppName contains "VALMEMEX" show the first article's summary. A failed
            // lookup leaves the subtitle empty, not the folder subtitle.
            if (((string)Xamarin.Forms.Application.Current.Resources["AppName"]).Contains("VALMEMEX"))
            {
                try
                {
                    var childArticle = GetFirstArticle(issueFolder.Id);
                    heroSubtitle.Text = childArticle.Summary;
                }
                catch (Exception) { heroSubtitle.Text = ""; }

            }
            // This runs after the VALMEMEX block, so when both apply the first article's name and
            // summary win. Any failure, including a null article, blanks both title and subtitle.
            if ((bool)Xamarin.Forms.Application.Current.Resources["HetoTemplateShouldGetDataFromFirstItem"])
            {
                try
                {
                    var issueFirstArticle = GetFirstArticle(issueFolder.Id);
                    heroTitle.Text = (bool)Xamarin.Forms.Application.Current.Resources["CapitalizeHeroItemTitle"] ? issueFirstArticle.Name.ToUpper() : issueFirstArticle.Name;
                    heroSubtitle.Text = issueFirstArticle.Summary;
                }
                catch (Exception) { heroTitle.Text = ""; heroSubtitle.Text = ""; }
            }
            heroSubtitle.TextColor = Xamarin.Forms.Color.FromHex(heroItemSettings.SubtitleColor);

            // The tablet branch builds and returns its own tree. Everything after this block is
            // the phone layout.
            if (Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet)
            {
                layout.Style = (Style)Xamarin.Forms.Application.Current.Resources["templateHeroTabletStyle"];
                parentLayout.Style = (Style)Xamarin.Forms.Application.Current.Resources["templateCoverContainerTabletStyle"];
                templateImage.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroImageTabletStyle"];
                multiplier = (double)Xamarin.Forms.Application.Current.Resources["TemplateHeightMultiplierTablet"];
                relativeLayout.Children.Add(templateImage, xConstraint: Constraint.Constant(0), yConstraint: Constraint.Constant(0),
                    widthConstraint: Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    heightConstraint: Constraint.RelativeToParent((parent) => { return parent.Width * multiplier; })
                    );
                // overlaySize is set inside the x constraint, at 28% of the image width, and the
                // other three constraints reuse it. Example: an image 500 wide and 300 high gives
                // a 140 square badge at x 360, y 160, in the bottom-right corner.
                double overlaySize = 0;
                relativeLayout.Children.Add(downloadOverlay,
                        xConstraint: Constraint.RelativeToView(templateImage, (parent, view) => { overlaySize = view.Width * .28; return view.Width - overlaySize; }),
                        yConstraint: Constraint.RelativeToView(templateImage, (parent, view) => { return view.Height - overlaySize; }),
                        widthConstraint: Constraint.RelativeToView(templateImage, (parent, view) => { return overlaySize; }),
                         heightConstraint: Constraint.RelativeToView(templateImage, (parent, view) => { return overlaySize; }));


                titleGroup.Style = (Style)Xamarin.Forms.Application.Current.Resources["templateHeroTitleGroupTabletStyle"];
                heroStaticTitle.Style = (Style)Xamarin.Forms.Application.Current.Resources["templateHeroStaticTitleTabletStyle"];
                heroUnderline.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroBoxUnderlineStyle"];
                parentTitle.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroParentTitleTabletStyle"];
                heroTitle.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroSecondTitleTabletStyle"];
                heroSubtitle.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroSubtitleTabletStyle"];
                // On tablets this frame holds only the image. The progress bar and the title group
                // sit below it in the outer layouts, whereas the phone branch places both inside
                // its inner frame.
                Frame frame = new Frame();
                frame.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroFrame"];
                frame.Content = relativeLayout;
                titleGroup.Children.Add(parentTitle);
                titleGroup.Children.Add(heroTitle);
                titleGroup.Children.Add(heroSubtitle);
                parentLayout.Children.Add(frame);
                parentLayout.Children.Add(progressBar);
                layout.Children.Add(parentLayout);
                layout.Children.Add(titleGroup);
                parentFrame.Content = layout;
                return parentFrame;
            }

            // Phone layout: one inner frame holds a vertical stack with the image area, the
            // progress bar and the titles, in that order.
            layout.Style = (Style)Xamarin.Forms.Application.Current.Resources["templateHeroStyle"];
            heroStaticTitle.Style = (Style)Xamarin.Forms.Application.Current.Resources["templateHeroStaticTitleStyle"];
            heroUnderline.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroBoxUnderlineStyle"];

            Frame innerFrame = new Frame();
            innerFrame.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroFrame"];

            var stackLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            templateImage.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroImageStyle"];


            multiplier = (double)Xamarin.Forms.Application.Current.Resources["TemplateHeightMultiplier"];
            // Same constraints as the tablet branch: full parent width and a height of width times
            // the phone multiplier.
            relativeLayout.Children.Add(templateImage, xConstraint: Constraint.Constant(0), yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                heightConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * multiplier;
                }
                ));

            double phoneOverlaySize = 0;
            // Same corner-badge sizing as the tablet branch: the x constraint sets phoneOverlaySize to
            // 28% of the image width, and the other three constraints reuse it.
            relativeLayout.Children.Add(downloadOverlay,
                    xConstraint: Constraint.RelativeToView(templateImage, (parent, view) => { phoneOverlaySize = view.Width * .28; return view.Width - phoneOverlaySize; }),
                    yConstraint: Constraint.RelativeToView(templateImage, (parent, view) => { return view.Height - phoneOverlaySize; }),
                    widthConstraint: Constraint.RelativeToView(templateImage, (parent, view) => { return phoneOverlaySize; }),
                    heightConstraint: Constraint.RelativeToView(templateImage, (parent, view) => { return phoneOverlaySize; }));


            titleGroup.Style = (Style)Xamarin.Forms.Application.Current.Resources["templateHeroTitleGroupStyle"];
            parentTitle.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroParentTitleStyle"];
            heroTitle.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroSecondTitleStyle"];
            heroSubtitle.Style = (Style)Xamarin.Forms.Application.Current.Resources["heroSubtitleStyle"];
            // The progress bar goes directly under the image, before the titles, so it appears
            // between the cover and the text.
            stackLayout.Children.Add(relativeLayout);
            stackLayout.Children.Add(progressBar);

            titleGroup.Children.Add(parentTitle);
            titleGroup.Children.Add(heroTitle);
            titleGroup.Children.Add(heroSubtitle);
            stackLayout.Children.Add(titleGroup);

            innerFrame.Content = stackLayout;

            layout.Children.Add(innerFrame);

            parentFrame.Content = layout;

            return parentFrame;
        }

        /// <summary>
        /// Chooses between two navigation messages based on a resource flag. In article mode it
        /// publishes the folder with the latest article's id as the position. If GetFirstArticle
        /// returns null, reading its Id throws inside the tap handler.
        /// </summary>
        private void DoTemplateItemTapped(string id, string title)
        {
            if ((bool)Xamarin.Forms.Application.Current.Resources["HomeTemplateHeroItemShouldGoToArticle"])
            {
                var firstArticle = GetFirstArticle(id);
                ContentNavigationAndPositionMessage message = new ContentNavigationAndPositionMessage
                {
                    NodeId = id,
                    NodeTitle = title,
                    NodeIdForPosition = firstArticle.Id
                };

                _eventAggregator.GetEvent<ContentMenuNavigationAndPositionEvent>().Publish(message);
            }
            else
            {
                // In folder mode the same message is sent to the content menu and, when
                // ShouldReloadMenuItmes is set, also to the carousel.
                ContentNavigationMessage message = new ContentNavigationMessage
                {
                    NodeId = id,
                    NodeTitle = title
                };

                _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(message);
                if ((bool)Xamarin.Forms.Application.Current.Resources["ShouldReloadMenuItmes"])
                {
                    _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(message);
                }
            }

           
        }

        /// <summary>
        /// Creates a new AuthService on every call and returns its verdict. The tap handler
        /// downloads only when this returns true and re-attaches itself otherwise.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            AuthService authService = new AuthService(this._contentRepository, this._eventAggregator,
             this._navigationService, _dialogService, _errorLog);

            return await authService.HandleUserAuthorizationAsync(nodeId);
        }

        /// <summary>
        /// Used only when the folder's publishing type string cannot be parsed. It returns
        /// FeedBased when the RootParentId resource equals one fixed id, and IssueBased for any
        /// other value.
        /// </summary>
        private static ContentPublishingType GetFallbackFolderType()
        {
            var shortAppId = (string)Xamarin.Forms.Application.Current.Resources["RootParentId"];
            if (shortAppId == "2958B82C-F178-4975-924A-D7E4572DF252")
            {
                return ContentPublishingType.FeedBased;
            }
            return ContentPublishingType.IssueBased;
        }

        private void UpdateDownloadProgress(double downloadProgress)
        {
            // ProgressTo animates the bar linearly from its current value to the published one
            // over 3000 ms.
            progressBar.ProgressTo(downloadProgress, 3000, Easing.Linear);
        }

        /// <summary>
        /// The repository's latest article in the folder serves as the first article for the
        /// subtitle, the title override and article navigation.
        /// </summary>
        private ArticleHtml GetFirstArticle(string id)
        {
            return _contentRepository.GetLatestArticleFromIssue(id);
        }

        /// <summary>
        /// Empty body: nothing is unsubscribed or detached when this runs.
        /// </summary>
        public override void Cleanup()
        {

        }
    }
}
