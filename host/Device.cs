// The Android OS's part in starting BrivoLin on this machine: the device's storage, the installed app (its assets and
// manifest beside these assemblies), the app's server settings pointed at the server given, then MainActivity
// through OnCreate, OnStart and OnResume. The main loop is run by the caller.
using System;
using System.IO;
using Android.App;
using BRINOFEN.Base;
using BrivoLin.Droid;
using SQLite;

namespace BrivoLin.Host
{
    public class Device
    {
        // The app's server addresses that live in its resources; their paths stay, their host becomes the server's.
        static readonly string[] ServerResources = { "AUTH_URL", "AUTH_USER_STATUS_URL", "ErrorLoggingServiceUrl" };

        readonly Uri server;
        readonly Instrumentation instrumentation = new Instrumentation();

        public MainActivity Activity { get; private set; }

        public Device(string storageDir, string serverUrl)
        {
            Android.App.Application.StorageDir = storageDir;
            server = new Uri(serverUrl);
        }

        public void Start()
        {
            PointSettingsAtServer();
            Activity = new MainActivity();
            instrumentation.CallActivityOnCreate(Activity, null);
            foreach (var key in ServerResources)
            {
                var shipped = new Uri((string)Xamarin.Forms.Application.Current.Resources[key]);
                Xamarin.Forms.Application.Current.Resources[key] = new Uri(server, shipped.PathAndQuery).ToString();
            }
            instrumentation.CallActivityOnStart(Activity);
            instrumentation.CallActivityOnResume(Activity);
        }

        // The database rows the app reads its content, user-data and podcast servers from, written into the device's
        // database (copied from the app's seed as the app itself would) before the app starts.
        void PointSettingsAtServer()
        {
            var files = new FileAccessService();
            var dbPath = files.GetLocalFilePath(new LocalSettings()._dbFileName);
            files.CopyAssetsFile(new LocalSettings()._dbFileName, dbPath);
            using (var db = new SQLiteConnection(dbPath, true))
            {
                var address = server.ToString().TrimEnd('/');
                foreach (var key in new[] { "CDNUrl", "UserDataUrl", "PodcastUrl" })
                    db.Execute("INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES (?, ?)", key, address);
            }
        }
    }
}
