// Stand-in for Android.App.Application (Mono.Android): the process-wide application and its static Context, and where
// the OS (the host or a test) has put the app: its install dir (AndroidManifest.xml, Assets/) and its data dir.
using System;
using System.IO;
using Android.Content;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Context context;
        static string installDir, storageDir;

        // The application context; the host (playing the OS) may set its own before the activity starts.
        public static Context Context { get => context ?? (context = new Application()); set => context = value; }

        // Where the app is installed: AndroidManifest.xml and Assets/ lie there. By default the folder of the app's
        // assemblies, where the build copies them.
        public static string InstallDir { get => installDir ?? AppContext.BaseDirectory; set => installDir = value; }

        // The app's data dir on the device (Android's /data/data/<package>); Context.FilesDir is its files/ folder.
        // By default a folder in the temp dir.
        public static string StorageDir
        {
            get => storageDir ?? Path.Combine(Path.GetTempPath(), "android-device", "data");
            set => storageDir = value;
        }
    }
}
