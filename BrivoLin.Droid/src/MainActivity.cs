/*
 * Starts the shared Xamarin.Forms app on Android. OnCreate initialises Forms before
 * LoadApplication builds App with AndroidInitializer. Forms.Init has to come first because the
 * app's pages need the Forms platform set up. RegisterTypes then places the Android services both
 * in the Prism container and in DependencyService.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using BRINOFEN.Base;
using BRINOFEN.Base.Models.Interfaces;
using BRINOFEN.Base.Services.Interfaces;
using BrivoLin.Droid.Helpers;
using BrivoLin.Droid.Services;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BrivoLin.Droid
{
    /// <summary>
    /// With SingleTop, a launch while this activity is already on top reuses it instead of stacking
    /// a second copy.
    /// </summary>
    [Activity(Label = "BrivoLin", Theme = "@style/MainTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            LoadApplication(new App(new AndroidInitializer()));
        }
    }

    /// <summary>
    /// Registers the platform services where the shared code fetches them: view models take them from the
    /// container, other code from DependencyService.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Singletons, so every view model resolved from the container shares one instance of
            // each service.
            containerRegistry.RegisterSingleton<IAnalytics, AnalyticsService>();
            containerRegistry.RegisterSingleton<INetworkService, NetworkService_Android>();
            containerRegistry.RegisterSingleton<IDeviceInfo, DeviceInfo>();
            containerRegistry.RegisterSingleton<IAppVersionProvider, AppVersionProvider>();
            containerRegistry.RegisterSingleton<IFileAccessService, FileAccessService>();

            // DependencyService keeps its own registrations and creates its own instances,
            // separate from the container's. IFileAccessService is registered only in the
            // container, and IDeviceInfoService only here.
            DependencyService.Register<IAnalytics, AnalyticsService>();
            DependencyService.Register<INetworkService, NetworkService_Android>();
            DependencyService.Register<IDeviceInfo, DeviceInfo>();
            DependencyService.Register<IAppVersionProvider, AppVersionProvider>();
            DependencyService.Register<IDeviceInfoService, DeviceInfoService_Android>();
        }
    }
}
