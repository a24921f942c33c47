// Stand-in for Android.Content.Context / ContextWrapper (Mono.Android): the base of the app, activities and services,
// and their view of the device: the app's assets and manifest in its install dir, its files dir in the device's
// storage (both set on Android.App.Application), its resources and theme and the system services.
using System.IO;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";

        static readonly Resources resources = new Resources();
        static readonly PackageManager packageManager = new DevicePackageManager();

        public AssetManager Assets => new AssetManager(Path.Combine(Android.App.Application.InstallDir, "Assets"));
        public Resources Resources => resources;
        public PackageManager PackageManager => packageManager;
        public string PackageName => PackageManager.Installed(Android.App.Application.InstallDir).PackageName;
        public Resources.Theme Theme => new Resources.Theme(ThemeStyle);

        // The theme's style ("@style/Name"): the manifest's <application android:theme>, for an activity its own.
        internal virtual string ThemeStyle =>
            (string)System.Xml.Linq.XDocument.Load(Path.Combine(Android.App.Application.InstallDir, "AndroidManifest.xml")).Root
                .Element("application")?.Attribute((System.Xml.Linq.XNamespace)"http://schemas.android.com/apk/res/android" + "theme");

        // <storage dir>/files, created when missing, as Android's getFilesDir() does.
        public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Android.App.Application.StorageDir, "files")).FullName);

        public Java.Lang.Object GetSystemService(string name) => name == ConnectivityService ? new Android.Net.ConnectivityManager() : null;
    }

    public class ContextWrapper : Context { }
}
