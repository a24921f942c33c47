// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes (Visual Studio
// App Center SDK): the start call and error tracking the app makes, recorded here and written to the console.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }
        public static Type[] Services { get; private set; } = Type.EmptyTypes;

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services = services ?? Type.EmptyTypes;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        static readonly List<Exception> errors = new List<Exception>();

        public static IReadOnlyList<Exception> TrackedErrors { get { lock (errors) return errors.ToArray(); } }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (errors) errors.Add(exception);
            Console.WriteLine("Crashes.TrackError: " + exception);
            if (properties != null)
                foreach (var p in properties) Console.WriteLine("  " + p.Key + " = " + p.Value);
        }
    }
}
