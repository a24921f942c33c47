// Stand-in for Android.OS.Build (Mono.Android): the device's build values; this device is a Pixel 2 (1080 x 1920 at
// 2.625 pixels a dp, the screen of Android.Util.DisplayMetrics).
namespace Android.OS
{
    public static class Build
    {
        public static string Model => "Pixel 2";
    }
}
