// Stand-in for Android.Util.DisplayMetrics (Mono.Android): the device screen's size in pixels and its density (pixels
// a dp). The Forms platform stand-in's screen (Forms.cs ScreenInfo) reads the same values.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
    }
}
