using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Net;
using BRINOFEN.Base;
using BrivoLin.Host;
using Xamarin.Forms.Platform.Android;
using Xunit;

// One app, one main loop and one device at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoLin.Tests
{
    /// <summary>
    /// Starts the app as the host does, on a device of its own, against the stand-in server. A new process starts
    /// with no app statics, so a new start also drops the one Repository of the last one.
    /// </summary>
    public class TestDevice
    {
        public string StorageDir { get; } = Path.Combine(Path.GetTempPath(), "brivolin-tests", Guid.NewGuid().ToString("N"));

        public Device Device { get; private set; }

        public TestDevice Start(bool online = true, string server = null)
        {
            ConnectivityManager.AirplaneMode = !online;
            Forms.AlertResponder = null;
            typeof(MXRepo).GetField("repository", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Device = new Device(StorageDir, server ?? StandInServer.Url);
            Device.Start();
            return this;
        }

        public static void RunUntil(Func<bool> done, int seconds = 20) =>
            Assert.True(Forms.RunMainLoopUntil(done, TimeSpan.FromSeconds(seconds)),
                "Timed out; pages shown: " + string.Join(", ", Forms.ShownPages) + "; alerts: " + string.Join(" | ", Forms.Alerts));
    }
}
