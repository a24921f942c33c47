// Stand-in for Android.Content.Res.Resources (Mono.Android): the app's resources as the device gives them; here its
// display metrics.
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }
}
