// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes (Visual Studio
// App Center SDK): the start call and error tracking the app makes, written to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Console.WriteLine("AppCenter.Start: " + string.Join(", ", (services ?? Type.EmptyTypes).Select(s => s.Name)));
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
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.WriteLine("Crashes.TrackError: " + exception);
            if (properties != null)
                foreach (var p in properties) Console.WriteLine("  " + p.Key + " = " + p.Value);
        }
    }
}
