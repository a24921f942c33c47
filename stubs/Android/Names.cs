// Stand-in for the small Android names BrivoLin.Droid uses (Mono.Android): the framework's resource ids (Android.Resource),
// Android.Provider.ContactsContract, Android.Animation.StateListAnimator and Android.Net.Uri.
namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Copy = 16908321;
        }
    }
}

namespace Android.Provider
{
    public static class ContactsContract { }
}

namespace Android.Animation
{
    public class StateListAnimator : Java.Lang.Object { }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) => this.text = text;
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}
