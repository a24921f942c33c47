// Stand-in for Android.OS.Bundle (Mono.Android): a string-keyed value map passed to activities.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;
        internal IReadOnlyDictionary<string, object> Values => values;
    }
}
