/*
 * Builds a hero tile for one article and returns an empty StackLayout whenever the widget record,
 * the article or the style settings are missing. LoadSelf looks up the widget by Id, runs its
 * DataQuery with the parent node id filled in, and reads colours and texts from the widget's JSON
 * StyleProperties. It then fires an analytics event for the parent folder and nests the image and
 * title labels in layouts styled from application resources, with one branch for tablets and one
 * for other idioms. A tap on the image or the titles asks a new AuthService to authorize the
 * article, then checks connectivity and publishes a carousel position event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using BRINOFEN.Base.Infrastructure;

namespace BRINOFEN.Base.Models
{
    class ArticleHeroWidget : WidgetBase, IAuthorizableContent
    {
        private IEventAggregator _eventAggregator;
        private Repository _contentRepository;
        private StringsManager _stringsManager;
        private INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;

        /// <summary>
        /// Kept in a field so the tap lambda can detach and reattach itself by reference; each
        /// LoadSelf that finds an article assigns it a new value.
        /// </summary>
        EventHandler ImageTappedHandler;

        public ArticleHeroWidget(IEventAggregator eventAggregator,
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
            StackLayout layout = new StackLayout();
            // Both the Id and the repository are needed for the lookup, so either being null
            // yields an empty, unstyled layout.
            if (Id == null || _contentRepository == null) { return layout; }

            var widget = _contentRepository.GetWidgetById(Id);
            if (widget == null)
            {
                return layout;
            }

            // Deserialized before use but checked for null only after the tap handler is built; a
            // JSON text of "null" gives a null settings object.
            HeroFullWidthSettings settings = JsonConvert.DeserializeObject<HeroFullWidthSettings>(widget.StyleProperties);

            // The [NODE_ID] placeholder becomes ParentNodeId as a quoted literal with embedded
            // single quotes doubled. For example, a'b becomes 'a''b'. A null ParentNodeId gives an
            // empty literal ''.
            var article = _contentRepository.GetArticleHtmlByQuery(widget.DataQuery.Replace("[NODE_ID]", "'" + ParentNodeId?.Replace("'", "''") + "'"));
            if (article == null) { return layout; }

            var parentFolder = _contentRepository.GetParentFolderForNodeId(article.Id);

            // Runs before the settings check, so the event fires even when an empty layout is
            // returned later; PushEvent skips empty folder names.
            PushEvent(parentFolder.Name);

            Frame widgetFrame = new Frame();
            widgetFrame.Padding = new Thickness(0);

            StackLayout outerStackLayout = new StackLayout();

            CachedImage image = new CachedImage
            {
				DownsampleToViewSize = true,
				RetryCount = 3,
				RetryDelay = 200
			};

            // The resource must hold a bool or the cast throws. A crop ratio of 3 to 1 on tablets
            // and 2 to 1 elsewhere makes a 1200-wide phone image show a 600-tall band.
            if ((bool)Application.Current.Resources["heroWidgetShouldCropImage"])
            {
                image.Transformations = new List<ITransformation>() {
                    new CropTransformation() {
                        XOffset = 0.0,
                        YOffset = 0.0,
                        CropWidthRatio = Device.Idiom == TargetIdiom.Tablet ? 3 : 2,
                        CropHeightRatio = 1.0,
                        ZoomFactor = 1.0
                    }
                };
            }

            RelativeLayout imageRelativeLayout = new RelativeLayout();
            StackLayout titlesStackLayout = new StackLayout();
            Label titleStaticLabel = new Label();
            BoxView titleUnderline = new BoxView();

            // The parent label is upper-cased only when the resource flag is true, and its colour
            // comes from the parent folder's id.
            ConstrainedLabel titleParentLabel = new ConstrainedLabel
            {
                Text = (bool)Application.Current.Resources["CapitalizeHeroItemParentTitle"] ? parentFolder.Name.ToUpper() : parentFolder.Name,
                TextColor = MXGlobalInfo.GetInstance().GetColorForNodeId(parentFolder.Id, false)
            };
            ConstrainedLabel titleArticleLabel = new ConstrainedLabel();
            ConstrainedLabel titleSummaryLabel = new ConstrainedLabel();

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The handler awaits authorization first and stops if it is refused.
            // DoTemplateItemTapped is async void, so the handler is detached only while its
            // synchronous part runs, up to its first await.
            ImageTappedHandler = async (sender, e) =>
            {
                if (!await HandleUserAuthorizationAsync(article.Id))
                    return;

                tapGestureRecognizer.Tapped -= ImageTappedHandler;
                DoTemplateItemTapped(article.Id, article.Name);
                tapGestureRecognizer.Tapped += ImageTappedHandler;
            };

            // Returns after the tap handler exists but before anything is attached, so no gesture
            // is wired on the empty layout.
            if (settings == null) { return layout; }

            image.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer.Tapped += ImageTappedHandler;

            // When the article names no image, the first image found among its contents is used
            // instead.
            var imageId = string.Empty;
            if (string.IsNullOrWhiteSpace(article.ImageId))
            {
                imageId = _contentRepository.GetFirstArticleImageId(article.Id);
            }
            else
            {
                imageId = article.ImageId;
            }
            var imageInfo = _contentRepository.GetImageById(imageId);
            // If no image record is found, a null location is passed through to ImageHandler.
            image.Source = ImageHandler.GetImageLocation(imageInfo?.Location);

            // The same recognizer serves the image and the titles, so both run the one handler and
            // both are affected when it detaches itself.
            titlesStackLayout.GestureRecognizers.Add(tapGestureRecognizer);

            titleStaticLabel.Text = settings.StaticTitleText;
            titleStaticLabel.TextColor = Color.FromHex(settings.StaticTitleColor);

            titleUnderline.BackgroundColor = Color.FromHex(settings.StaticTitleUderlineColor);

            titleArticleLabel.Text = article.Name;
            titleArticleLabel.TextColor = Color.FromHex(settings.FolderTitleColor);

            titleSummaryLabel.Text = article.Summary;
            titleSummaryLabel.TextColor = Color.FromHex(settings.SubtitleColor);

            widgetFrame.Style = (Style)Application.Current.Resources["heroOuterFrame"];
            // The height constraints below capture this variable and are evaluated at layout time,
            // so it must hold the multiplier before layout. For example, a width of 800 with a
            // multiplier of 0.5 gives an image 400 high.
            var heightMultiplier = 0.0;

            // On tablets the static title and underline sit in the titles stack beside the other
            // labels, and the widget returns from inside this branch.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                layout.Style = (Style)Application.Current.Resources["templateHeroTabletStyle"];
                outerStackLayout.Style = (Style)Application.Current.Resources["templateCoverContainerTabletStyle"];
                image.Style = (Style)Application.Current.Resources["heroImageTabletStyle"];
                heightMultiplier = (double)Application.Current.Resources["TemplateHeightMultiplierTablet"];
                imageRelativeLayout.Children.Add(
                        image,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => parent.Width),
                        Constraint.RelativeToParent((parent) => parent.Width * heightMultiplier)
                );
                titlesStackLayout.Style = (Style)Application.Current.Resources["templateHeroTitleGroupTabletStyle"];

                titleStaticLabel.Style = (Style)Application.Current.Resources["templateHeroStaticTitleTabletStyle"];
                titleUnderline.Style = (Style)Application.Current.Resources["heroBoxUnderlineStyle"];
                titleParentLabel.Style = (Style)Application.Current.Resources["heroParentTitleTabletStyle"];
                titleArticleLabel.Style = (Style)Application.Current.Resources["heroSecondTitleTabletStyle"];
                titleSummaryLabel.Style = (Style)Application.Current.Resources["heroSubtitleTabletStyle"];

                titlesStackLayout.Children.Add(titleStaticLabel);
                titlesStackLayout.Children.Add(titleUnderline);
                titlesStackLayout.Children.Add(titleParentLabel);
                titlesStackLayout.Children.Add(titleArticleLabel);
                titlesStackLayout.Children.Add(titleSummaryLabel);
                
                outerStackLayout.Children.Add(imageRelativeLayout);
                layout.Children.Add(outerStackLayout);
                layout.Children.Add(titlesStackLayout);
                widgetFrame.Content = layout;

                return widgetFrame;
            }

            // On other idioms the static title and underline sit directly in the outer layout,
            // above an inner frame that holds the image and the titles stack.
            layout.Style = (Style)Application.Current.Resources["templateHeroStyle"];
            titleStaticLabel.Style = (Style)Application.Current.Resources["templateHeroStaticTitleStyle"];
            titleUnderline.Style = (Style)Application.Current.Resources["heroBoxUnderlineStyle"];

            Frame innerFrame = new Frame();
            innerFrame.Style = (Style)Application.Current.Resources["heroFrame"];

            StackLayout innerStackLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };

            image.Style = (Style)Application.Current.Resources["heroImageStyle"];
            heightMultiplier = (double)Application.Current.Resources["TemplateHeightMultiplier"];
            imageRelativeLayout.Children.Add(
                image,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => parent.Width),
                Constraint.RelativeToParent((parent) => parent.Width * heightMultiplier)
            );

            titlesStackLayout.Style = (Style)Application.Current.Resources["templateHeroTitleGroupStyle"];

            titleParentLabel.Style = (Style)Application.Current.Resources["heroParentTitleStyle"];
            titleArticleLabel.Style = (Style)Application.Current.Resources["heroSecondTitleStyle"];
            titleSummaryLabel.Style = (Style)Application.Current.Resources["heroSubtitleStyle"];

            layout.Children.Add(titleStaticLabel);
            layout.Children.Add(titleUnderline);

            innerStackLayout.Children.Add(imageRelativeLayout);
            titlesStackLayout.Children.Add(titleParentLabel);
            titlesStackLayout.Children.Add(titleArticleLabel);
            titlesStackLayout.Children.Add(titleSummaryLabel);
            innerStackLayout.Children.Add(titlesStackLayout);

            innerFrame.Content = innerStackLayout;

            layout.Children.Add(innerFrame);

            widgetFrame.Content = layout;
            return widgetFrame;
        }

        /// <summary>
        /// Being async void, any exception after the first await cannot be observed by the tap
        /// handler.
        /// </summary>
        private async void DoTemplateItemTapped(string id, string title)
        {
            // The offline alert appears only when the network check fails and the UseWebImages
            // resource is false; when web images are enabled, the event is published even offline.
            if (!NetworkService.CheckNetworkStatus() && !(bool)Application.Current.Resources["UseWebImages"])
            {
                await _dialogService.DisplayAlertAsync("No Connection", "Please connect to the internet in order to download this issue", "OK");
                return;
            }

            // Publishes the index 1 to whoever listens for carousel position changes; the id and
            // title arguments do not affect what is sent.
            _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(1);
        }

        /// <summary>
        /// Sends an "open_template" analytics event tagged with the current user id through the
        /// platform IAnalytics service. A null or empty name sends nothing.
        /// </summary>
        private void PushEvent(string contentName)
        {
            if (string.IsNullOrEmpty(contentName))
            {
                return;
            }

            var @event = new AnalyticsEvent();
            @event.Key = "open_template";
            @event.Value = contentName;
            @event.UserInfoKey = "user_authentication_id";
            @event.UserInfoValue = _contentRepository.GetCurrentUserId();
            Xamarin.Forms.DependencyService.Get<IAnalytics>().PushEvent(@event);
        }

        public override void Cleanup()
        {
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
