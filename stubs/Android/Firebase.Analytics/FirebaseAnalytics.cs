// Stand-in for Firebase.Analytics.FirebaseAnalytics (Xamarin.Firebase.Analytics): the app's analytics. Nothing is sent
// anywhere; each logged event and user property is written to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public void LogEvent(string name, Bundle parameters)
        {
            var line = string.Join(" ", new[] { name }.Concat((parameters?.Values ?? new KeyValuePair<string, object>[0]).Select(p => $"{p.Key}={p.Value}")));
            Console.WriteLine($"[analytics] {line}");
        }

        // A property without a name is refused, as Firebase refuses invalid names.
        public void SetUserProperty(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) { Console.WriteLine($"[analytics] user property refused: no name ({value})"); return; }
            Console.WriteLine($"[analytics] user property {name}={value}");
        }
    }
}
