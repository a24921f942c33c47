/*
 * Starts the Prism application. RegisterTypes fills the container first, and every
 * Container.Resolve in the other members depends on those registrations. OnInitialized loads the
 * app's XAML, stores the saved text-size preset and navigates to InitialDataLoadingPage. OnStart
 * and OnResume both re-check the stored user's status with the auth service and refresh content
 * when a root node exists. OnStart also starts App Center and a repeating 20-second user-data
 * sync. ContentManager and UserDataManager are built on first access and then reused, and both
 * share the single Repository instance registered in RegisterTypes.
 */
#region

using BRINOFEN.Base;
using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Services.CPD;
using BRINOFEN.Base.Services.UserData;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.ViewModels.Auxiliary.LoginPages;
using Newtonsoft.Json;
using Prism.Events;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.Views;
using BRINOFEN.Base.Views.MasterDetailRoot;
using BRINOFEN.Base.ViewModels.Auxiliary.Cpd;
using BRINOFEN.Base.Views.Auxiliary.Cpd;
using BRINOFEN.Base.Views.Web;
using BRINOFEN.Base.ViewModels.Web;
using BRINOFEN.Base.Views.Auxiliary.User;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRINOFEN.Base.ViewModels.Auxiliary.User;
using BRINOFEN.Base.ViewModels.Auxiliary.Cpd.ProfilePages;
using BRINOFEN.Base.Views.Auxiliary.LoginPages;
using BRINOFEN.Base.Views.Auxiliary.Cpd.ProfilePages;

#endregion

namespace BrivoLin
{
    public partial class App : PrismApplication
    {
        #region -------------- Constructor ----------------

        /// <summary>
        /// Chains to the other constructor with a null platform initializer.
        /// </summary>
        public App()
            : this(null)
        {
        }

        /// <summary>
        /// A platform project can pass an initializer whose registrations Prism adds to the
        /// container alongside those from RegisterTypes.
        /// </summary>
        public App(IPlatformInitializer initializer)
            : base(initializer)
        {
        }

        #endregion

        #region ------------ Private Fields ---------------

        /// <summary>
        /// Null until the ContentManager property is first read, which creates it.
        /// </summary>
        private ContentManager _contentManager;
        /// <summary>
        /// Null until the UserDataManager property is first read, which creates it.
        /// </summary>
        private BaseUserDataManager _userDataManager;

        #endregion

        #region ------------ Public Properties ----------------

        /// <summary>
        /// Builds the manager once from services resolved out of the container, so it must not be
        /// read before RegisterTypes has run. Every later read returns the same cached object.
        /// </summary>
        public ContentManager ContentManager
        {
            get
            {
                if (_contentManager == null)
                {
                    var eventAggregator = Container.Resolve<IEventAggregator>();
                    // Repository is registered as an instance, so this is the same object that
                    // UserDataManager and the other members use.
                    var contentRepo = Container.Resolve<Repository>();
                    var analytics = Container.Resolve<IAnalytics>();
                    var errorLog = Container.Resolve<IErrorLog>();
                    _contentManager = new ContentManager(contentRepo, eventAggregator, analytics, errorLog);
                }

                return _contentManager;
            }
        }

        /// <summary>
        /// Built lazily like ContentManager but without analytics. The sync timer reaches it on its
        /// first network-connected tick.
        /// </summary>
        public BaseUserDataManager UserDataManager
        {
            get
            {
                if (_userDataManager == null)
                {
                    var eventAggregator = Container.Resolve<IEventAggregator>();
                    var contentRepo = Container.Resolve<Repository>();
                    var errorLog = Container.Resolve<IErrorLog>();
                    _userDataManager = new BaseUserDataManager(contentRepo, eventAggregator, errorLog);
                }

                return _userDataManager;
            }
        }

        #endregion

        /// <summary>
        /// Exceptions from the first navigation are caught and sent to the error log here because they
        /// cannot escape an async void override.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loads App.xaml first so its resources exist before anything reads them.
            // StoreSSOLinks, for example, looks up platform keys in Application.Current.Resources.
            InitializeComponent();
            // The article text size chosen in Settings, kept in the database; regular until one is chosen.
            Properties["TextSize"] = Container.Resolve<Repository>().GetTextSizePreset() ?? "font-regular";

            try
            {
                // The route is built with nameof, so it matches the page type registered for
                // navigation in RegisterTypes.
                await NavigationService.NavigateAsync($"{nameof(InitialDataLoadingPage)}");
            }
            catch (Exception ex)
            {
                // Only the message and stack trace are posted, together with the shared Repository
                // instance.
                await Container.Resolve<IErrorLog>().PostErrorMessage(Container.Resolve<Repository>(), ex.Message, ex.StackTrace);
            }
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Registers the existing MXRepo.Repository object itself, so every Resolve<Repository>
            // returns that one object instead of a new one.
            containerRegistry.RegisterInstance(MXRepo.Repository);
            // Singletons are created on first resolve and then shared for the rest of the app's
            // life.
            containerRegistry.RegisterSingleton<IErrorLog, ErrorLog>();
            containerRegistry.RegisterSingleton<StringsManager>();
            containerRegistry.RegisterSingleton<InAppPurchaseService>();
            containerRegistry.RegisterSingleton<SharingService>();
            containerRegistry.RegisterSingleton<ICPDManager, BaseCPDManager>();

            // Each page is paired with its view model, and Prism navigates to it by the page type
            // name by default.
            containerRegistry.RegisterForNavigation<InitialDataLoadingPage, InitialDataLoadingPageViewModel>();
            containerRegistry.RegisterForNavigation<MXMasterDetailPage>();
            containerRegistry.RegisterForNavigation<BaseNavigationPage, BaseNavigationPageViewModel>();
            containerRegistry.RegisterForNavigation<MasterCarousel, MasterCarouselViewModel>();
            containerRegistry.RegisterForNavigation<SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<HelpPage, HelpPageViewModel>();
            containerRegistry.RegisterForNavigation<BaseMediaPlayerHomePage, BaseMediaPlayerHomePageViewModel>();
            containerRegistry.RegisterForNavigation<BaseMediaPlayerPage, BaseMediaPlayerPageViewModel>();
            // LoginPage is bound to SILoginPageViewModel, whose name does not follow the page
            // name.
            containerRegistry.RegisterForNavigation<LoginPage, SILoginPageViewModel>();
            containerRegistry.RegisterForNavigation<GenericInfoPage, GenericInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<LoginWithInAppPurchasePage, LoginWithInAppPurchasePageViewModel>();
            containerRegistry.RegisterForNavigation<ProfilePage, ProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<MemberCardPage, MemberCardPageViewModel>();
            containerRegistry.RegisterForNavigation<CBBCLoginPage, CBBCLoginPageViewModel>();
            containerRegistry.RegisterForNavigation<RAeSLoginPage, RAeSLoginPageViewModel>();
            containerRegistry.RegisterForNavigation<VELVIVIKLoginPage, VELVIVIKLoginPageViewModel>();
            containerRegistry.RegisterForNavigation<JalberexProfilePage, JalberexProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<GenericFormPage, GenericFormPageViewModel>();
            containerRegistry.RegisterForNavigation<SelectListPage, SelectListPageViewModel>();
            containerRegistry.RegisterForNavigation<TextEditorPage, TextEditorPageViewModel>();
            containerRegistry.RegisterForNavigation<TextEditorPageShort, TextEditorPageShortViewModel>();
            containerRegistry.RegisterForNavigation<EmailEditorPage, EmailEditorPageViewModel>();
            containerRegistry.RegisterForNavigation<CpdOptionsPage, CpdOptionsPageViewModel>();
            containerRegistry.RegisterForNavigation<McqPage, McqPageViewModel>();
            containerRegistry.RegisterForNavigation<McqResultPage, McqResultPageViewModel>();
            containerRegistry.RegisterForNavigation<GalleryPage, GalleryPageViewModel>();
            containerRegistry.RegisterForNavigation<VideoPlayerPage, VideoPlayerPageViewModel>();
            containerRegistry.RegisterForNavigation<ExternalWebContentPage, ExternalWebContentPageViewModel>();
            containerRegistry.RegisterForNavigation<ViewReferencePopupPage, ViewReferencePopupPageViewModel>();
            containerRegistry.RegisterForNavigation<RateAppPopupPage, RateAppPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchPage, SearchPageViewModel>();
            containerRegistry.RegisterForNavigation<SearchResultDisplayPage, SearchResultDisplayPageViewModel>();
            containerRegistry.RegisterForNavigation<ManageLocalDownloads, ManageLocalDownloadsViewModel>();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Turns on App Center Analytics and Crashes, using a separate secret for each platform
            // in one string.
            AppCenter.Start("ios={ios-app-secret};" +
                    "android={android-app-secret};",
                typeof(Analytics),
                typeof(Crashes));

            // OnStart passes true and OnResume passes false. Both paths run the same status check
            // and content update.
            DoAppSpecificOperations(true);
            // The sync timer is started only here and not in OnResume, so resuming does not add a
            // second timer.
            StartupUserContentSyncService();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Re-checks the user and refreshes content each time the app returns to the
            // foreground.
            DoAppSpecificOperations(false);
        }

        private async void StartupUserContentSyncService()
        {
            // Device.StartTimer calls the callback every 20 seconds. Because the callback returns
            // true on every path, the timer repeats for as long as the app runs.
            Device.StartTimer(new TimeSpan(0, 0, 20), () =>
            {
                // When offline, the tick is skipped but the timer stays alive for the next
                // attempt.
                if (NetworkService.CheckNetworkStatus() == false)
                {
                    return true;
                }

                try
                {
                    // A synchronous exception from SyncUserData is discarded, and the callback
                    // still reaches return true, so the next tick runs.
                    UserDataManager.SyncUserData();
                }
                catch (Exception exception)
                {
                }

                return true; // True = Repeat again, False = Stop the timer
            });
        }

        private void DoAppSpecificOperations(bool isCalledFromStart)
        {
            // Services are resolved on each call. All of them come from the registrations in
            // RegisterTypes.
            var eventAggregator = Container.Resolve<IEventAggregator>();
            var contentRepo = Container.Resolve<Repository>();
            var analytics = Container.Resolve<IAnalytics>();
            var errorLog = Container.Resolve<IErrorLog>();

            try
            {
                // CheckUserStatus is async void, so it returns to this method at its first await.
                // UpdateContent then starts while the status check may still be running.
                CheckUserStatus(contentRepo, eventAggregator, errorLog);
                UpdateContent(contentRepo);
            }
            catch (Exception exception)
            {
                // ignored
            }
            finally
            {
                eventAggregator = null;
                contentRepo = null;
            }
        }

        /// <summary>
        /// Decides whether the stored user must be re-validated online, then applies the server's
        /// answer. If no user is stored, it does nothing.
        /// </summary>
        private async void CheckUserStatus(Repository contentRepo,
            IEventAggregator eventAggregator,
            IErrorLog errorLog)
        {
            var currentUser = contentRepo.GetCurrentUser();

            // When offline, a user authenticated within the last month is trusted as is. For
            // example, a user last authenticated 20 days ago gives LastAuthDateTime plus one month
            // later than now, so the method returns. At 40 days it falls through and still calls
            // the service.
            if (NetworkService.CheckNetworkStatus() == false && currentUser != null)
            {
                if (currentUser.LastAuthDateTime.AddMonths(1) > DateTime.UtcNow)
                {
                    return;
                }
            }

            if (currentUser != null)
            {
                var authService = new AuthService(contentRepo, eventAggregator, errorLog);
                // Sends the stored id and token to the server. A null result leaves the stored
                // user unchanged.
                var platformData = await authService.CheckUserStatus(currentUser.Id, currentUser.UserToken);

                // An "Invalid" permission marks the user unauthorized and saves that. In that case
                // the SSO links and member card are not touched.
                if (platformData != null && platformData.Permissions.Contains("Invalid"))
                {
                    currentUser.IsAuthorized = false;
                    contentRepo.SaveUserInfo(currentUser);
                }
                else if (platformData != null)
                {
                    StoreSSOLinks(platformData.Features, contentRepo);

                    // Features[0] holds the SSO links JSON and Features[1] the member card, so
                    // the card is written only when both are present.
                    if (platformData.Features != null && platformData.Features.Count > 1)
                    {
                        await contentRepo.UpdateUserPermissionListAsync(currentUser.Id, platformData.Features[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces four platform links in the Settings table with values read from the first
        /// feature string, which is JSON. Each key name comes from the app's resources. A null or
        /// empty list returns before any SQL runs.
        /// </summary>
        private void StoreSSOLinks(List<string> features, Repository contentRepo)
        {
            if (features == null || features.Count == 0)
            {
                return;
            }

            // Only the first entry is parsed here. CheckUserStatus handles the second entry, which
            // holds the member card.
            var platforms = JsonConvert.DeserializeObject<Platforms>(features.FirstOrDefault());

            // Removes any existing row for this key before it is written again.
            var deleteBrivoLinLinkQuery =
                $"DELETE FROM Settings WHERE [Key] ='{Xamarin.Forms.Application.Current.Resources["brivolinPlatformKey"]}'";
            contentRepo.ExecuteSQLCommand(deleteBrivoLinLinkQuery);

            // The value passes through EscapeSqlValue before it goes into the SQL text. A null
            // link becomes an empty string in the interpolation, so an empty value is stored.
            var insertOrReplaceQueryBrivoLin =
                $"INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('{Xamarin.Forms.Application.Current.Resources["brivolinPlatformKey"]}', '{EscapeSqlValue(platforms.brivolin)}')";
            contentRepo.ExecuteSQLCommand(insertOrReplaceQueryBrivoLin);

            var deletePDPLinkQuery =
                $"DELETE FROM Settings WHERE [Key] ='{Xamarin.Forms.Application.Current.Resources["pdpPlatformKey"]}'";
            contentRepo.ExecuteSQLCommand(deletePDPLinkQuery);

            var insertOrReplaceQueryPDP =
                $"INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('{Xamarin.Forms.Application.Current.Resources["pdpPlatformKey"]}', '{EscapeSqlValue(platforms.pdp)}')";
            contentRepo.ExecuteSQLCommand(insertOrReplaceQueryPDP);

            var deletePLDLinkQuery =
                $"DELETE FROM Settings WHERE [Key] ='{Xamarin.Forms.Application.Current.Resources["pldPlatformKey"]}'";
            contentRepo.ExecuteSQLCommand(deletePLDLinkQuery);

            var insertOrReplaceQueryPLD =
                $"INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('{Xamarin.Forms.Application.Current.Resources["pldPlatformKey"]}', '{EscapeSqlValue(platforms.pld)}')";
            contentRepo.ExecuteSQLCommand(insertOrReplaceQueryPLD);

            var deleteHLLinkQuery =
                $"DELETE FROM Settings WHERE [Key] ='{Xamarin.Forms.Application.Current.Resources["hlPlatformKey"]}'";
            contentRepo.ExecuteSQLCommand(deleteHLLinkQuery);

            var insertOrReplaceQueryHL =
                $"INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('{Xamarin.Forms.Application.Current.Resources["hlPlatformKey"]}', '{EscapeSqlValue(platforms.hl)}')";
            contentRepo.ExecuteSQLCommand(insertOrReplaceQueryHL);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal. For example,
        /// O'Neil becomes O''Neil. A null value returns null.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Asks ContentManager to update only when a non-blank root node id is stored. This is also
        /// the first point at which the ContentManager property may build the manager.
        /// </summary>
        private async void UpdateContent(Repository contentRepo)
        {
            var currentRoodId = contentRepo.GetRootNodeId();
            if (!string.IsNullOrWhiteSpace(currentRoodId))
            {
                ContentManager.UpdateContent(true);
            }
        }
    }
}
