/*
 * Drives the startup screen: it decides whether to download initial content, shows an optional
 * onboarding slideshow, and then leaves for the main carousel or goes back. OnNavigatedTo chooses
 * between showing onboarding only, online start-up (subscription check, migrations, initial data
 * packs), and offline start-up. IsDownloadingInitialContent and IsWizardDisplayed are shared
 * between OnNavigatedTo and DoGoToRoot. Closing the slideshow mid-download only hides it, and the
 * download's completion then navigates. Slide position drives the button label and when the
 * slideshow ends.
 */
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Models;
using BRINOFEN.Base.Models.Enums;
using BRINOFEN.Base.Models.Interfaces;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Models.StartupWizard;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using BRINOFEN.Base.Models.Content;

namespace BRINOFEN.Base.ViewModels.MasterDetailRoot
{
    public class InitialDataLoadingPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Compared with the current user's LoginType to find users who logged in through an in-app
        /// purchase.
        /// </summary>
        private readonly string _inAppPurchse = "InAppPurchse";

        public readonly Repository _contentRepository;
        private readonly IDeviceInfo _deviceInfo;
        public readonly IEventAggregator _eventAggregator;
        private readonly IAnalytics _analytics;
        private readonly IPageDialogService _dialogService;
        private readonly InAppPurchaseService _inAppPurchaseService;
        public const string PAGE_NAME = "InitialDataLoadingPage";
        private readonly IErrorLog _errorLog;

        public InitialDataLoadingPageViewModel(INavigationService navigationService, Repository contentRepository,
         IEventAggregator eventAggregator, InAppPurchaseService inAppPurchaseService, IAnalytics analytics,
         IDeviceInfo deviceInfo, IPageDialogService dialogService, IErrorLog errorLog) : base(navigationService)
        {
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _inAppPurchaseService = inAppPurchaseService;
            _analytics = analytics;
            _deviceInfo = deviceInfo;
            _dialogService = dialogService;
            _errorLog = errorLog;

            GoToRoot = new DelegateCommand(DoGoToRoot);
            GoToNextSlide = new DelegateCommand(DoGoToNextSlide);
            IsDownloadingInitialContent = false;
            // The carousel height is the screen height minus 180 in total; for example, an
            // 800-high screen gives 620.
            CarouselHeight = _deviceInfo.ScreenHeight - 80 -
                100;
            ButtonText = "Next";
            ScreenWidth = _deviceInfo.ScreenWidth;
            ScreenHeight = _deviceInfo.ScreenHeight;
            // One slide per wizard page count from the app resources, built once at construction.
            Items = GetWizardItems();
        }

        int _position;
        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value); }
        }

        string _buttonText;
        public string ButtonText
        {
            get { return _buttonText; }
            set { SetProperty(ref _buttonText, value); }
        }

        ObservableCollection<NodeBase> _items;
        public ObservableCollection<NodeBase> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        double _carouselHeight;
        public double CarouselHeight
        {
            get { return _carouselHeight; }
            set { SetProperty(ref _carouselHeight, value); }
        }

        double _screenWidth;
        public double ScreenWidth
        {
            get { return _screenWidth; }
            set { SetProperty(ref _screenWidth, value); }
        }

        double _screenHeight;
        public double ScreenHeight
        {
            get { return _screenHeight; }
            set { SetProperty(ref _screenHeight, value); }
        }

        bool _isWizardDisplayed;
        public bool IsWizardDisplayed
        {
            get => _isWizardDisplayed;
            set => SetProperty(ref _isWizardDisplayed, value);
        }

        public bool IsDownloadingInitialContent { get; set; }

        public DelegateCommand GoToRoot { get; set; }
        public DelegateCommand GoToNextSlide { get; set; }

        /// <summary>
        /// async void lifecycle hook: any exception in the branches below, including a failed
        /// download, ends in the catch block.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // The "showOnboardingScreens" parameter only shows the slideshow, subject to the
                // resource flag, and skips all loading; leaving then happens through the
                // slideshow's buttons.
                if (parameters != null && parameters.ContainsKey("showOnboardingScreens"))
                {
                    IsWizardDisplayed = (bool)Application.Current.Resources["DisplayStartupWizard"];
                }
                else if (NetworkService.CheckNetworkStatus())
                {
                    // Not awaited, so it runs alongside the migration and download steps; its
                    // errors are logged inside it.
                    CheckSubscriptionAndUpdateUserStatus();

                    var migrationManager = new MigrationManager(_contentRepository);
                    var migrationPerfomed = migrationManager.ExecuteMigrationScripts();

                    var rootNodeIdIsEmpty = string.IsNullOrWhiteSpace(_contentRepository.GetRootNodeId());

                    var contentManager = new ContentManager(_contentRepository, _eventAggregator, _analytics, _dialogService, _errorLog);

                    // Initial content is downloaded only after a migration has run or when no root
                    // node id is stored; otherwise the app goes straight on.
                    if (migrationPerfomed || rootNodeIdIsEmpty)
                    {
                        IsWizardDisplayed = (bool)Application.Current.Resources["DisplayStartupWizard"];
                        IsDownloadingInitialContent = true;
                        List<ContentPublishingType> contentTypesList = GetCurrentAppContentTypes();
                        foreach (ContentPublishingType contentType in contentTypesList)
                        {
                            // Content types are downloaded one after another in the order the
                            // resources list them.
                            await contentManager.DownloadInitialDataPack(contentType);
                        }
                        IsDownloadingInitialContent = false;
                        // If the slideshow is still showing, the user's Close leaves the page. If
                        // the user closed it during the download, DoGoToRoot only hid it, so
                        // IsWizardDisplayed is false here and navigation happens now.
                        if (!IsWizardDisplayed)
                        {
                            DoGoToRoot();
                        }
                    }
                    else
                    {
                        DoGoToRoot();
                    }

                    contentManager = null;
                }
                else
                {
                    // Offline start-up skips migrations and downloads; DoGoToRoot then opens the
                    // carousel in its no-connection form.
                    DoGoToRoot();
                }
            }
            catch (Exception ex)
            {
                // A failed download leaves the page as a finished one does: the slideshow's Close
                // button, or with no slideshow the page itself, moves on.
                IsDownloadingInitialContent = false;
                if (!IsWizardDisplayed)
                {
                    DoGoToRoot();
                }
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Order matters: a download in progress wins over everything, so pressing Close then only
        /// hides the slideshow and leaves navigation to OnNavigatedTo when the download ends.
        /// </summary>
        private async void DoGoToRoot()
        {
            if (IsDownloadingInitialContent)
            {
                IsWizardDisplayed = false;
            }
            else if (!NetworkService.CheckNetworkStatus())
            {
                // Offline, it resets the stack to the root carousel node and passes
                // "connnection=no" in the query.
                var rootNodeId = MXConstants.ROOT_NODE;
                await _navigationService.NavigateAsync($"/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?nodeId={rootNodeId}&connnection=no");
            }
            else if (_navigationService.GetNavigationUriPath() == "/InitialDataLoadingPage")
            {
                // When this page is the only entry in the stack (app start), the stack is replaced
                // with the main carousel at the root node.
                var rootNodeId = MXConstants.ROOT_NODE;
                await _navigationService.NavigateAsync($"/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?nodeId={rootNodeId}");
            }
            else
            {
                // Otherwise the page was pushed on top of existing pages, for example to replay
                // onboarding, so it simply goes back.
                await _navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// The last slide's button reads "Close". With 3 slides, positions 0 and 1 show "Next" and
        /// position 2 shows "Close".
        /// </summary>
        public void HandlePositionChanged(int position)
        {
            if (position == Items.Count - 1)
            {
                ButtonText = "Close";
            }
            else
            {
                ButtonText = "Next";
            }
        }

        private void DoGoToNextSlide()
        {
            // At the last slide the button leaves the page. With 3 slides, Position 2 gives 2 + 1
            // >= 3, so it goes to root. With no slides, the first press leaves.
            if (Position + 1 >= Items.Count)
            {
                DoGoToRoot();
            }
            else
            {
                Position++;
            }
        }

        /// <summary>
        /// Reads a comma-separated list of enum names from the "SupportedContentTypes" resource. A
        /// name that does not match ContentPublishingType makes Enum.Parse throw, which
        /// OnNavigatedTo's catch handles.
        /// </summary>
        private List<ContentPublishingType> GetCurrentAppContentTypes()
        {
            string[] contentTypes = ((string)Application.Current.Resources["SupportedContentTypes"]).Split(',');
            var result = new List<ContentPublishingType>();

            for (int i = 0; i < contentTypes.Length; i++)
            {
                result.Add((ContentPublishingType)Enum.Parse(typeof(ContentPublishingType), contentTypes[i]));
            }
            return result;
        }

        /// <summary>
        /// An expired or missing purchase de-authorizes only users whose login type is the in-app
        /// purchase one; other users and a missing user are left alone.
        /// </summary>
        private async void CheckSubscriptionAndUpdateUserStatus()
        {
            try
            {
                var checkSubscription = await _inAppPurchaseService.WasItemPurchasedAndStillActive();

                if (!checkSubscription)
                {
                    var currentUser = await _contentRepository.GetCurrentUserAsync();
                    if (currentUser != null && currentUser.LoginType == _inAppPurchse)
                    {
                        currentUser.IsAuthorized = false;
                        _contentRepository.SaveUserInfo(currentUser);
                    }
                }
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Pages are numbered from 1 up to and including the configured count; a count of 0 gives
        /// an empty collection.
        /// </summary>
        private ObservableCollection<NodeBase> GetWizardItems()
        {
            int numberOfWizardPages = (int)Application.Current.Resources["numberOfWizardPages"];

            var items = new ObservableCollection<NodeBase>();
            for (int i = 1; i <= numberOfWizardPages; i++)
            {
                items.Add(new WizardPage()
                {
                    PageNumber = i
                });
            }

            return items;
        }
    }
}
