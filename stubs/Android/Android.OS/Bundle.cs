// Stand-in for Android.OS.Bundle (Mono.Android): a string-keyed value map passed to activities and analytics; like
// Android's, it takes a null key, and putting a key again replaces its value.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();

        public void PutString(string key, string value)
        {
            values.RemoveAll(p => p.Key == key);
            values.Add(new KeyValuePair<string, object>(key, value));
        }

        internal IReadOnlyList<KeyValuePair<string, object>> Values => values;
    }
}
