// Stand-in for Firebase.Analytics.FirebaseAnalytics (Xamarin.Firebase.Analytics): the app's analytics. Nothing is sent
// anywhere; each logged event and user property is written to the console and kept for tests.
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
        readonly List<string> events = new List<string>();
        readonly Dictionary<string, string> userProperties = new Dictionary<string, string>();

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        // Events as printed: "name key=value key=value", in the order logged.
        public IReadOnlyList<string> LoggedEvents { get { lock (events) return events.ToArray(); } }
        public IReadOnlyDictionary<string, string> UserProperties { get { lock (events) return new Dictionary<string, string>(userProperties); } }

        public void LogEvent(string name, Bundle parameters)
        {
            var line = string.Join(" ", new[] { name }.Concat((parameters?.Values ?? new KeyValuePair<string, object>[0]).Select(p => $"{p.Key}={p.Value}")));
            lock (events) events.Add(line);
            Console.WriteLine($"[analytics] {line}");
        }

        // A property without a name is refused (logged, not kept), as Firebase refuses invalid names.
        public void SetUserProperty(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) { Console.WriteLine($"[analytics] user property refused: no name ({value})"); return; }
            lock (events) userProperties[name] = value;
            Console.WriteLine($"[analytics] user property {name}={value}");
        }
    }
}
