/*
 * Gives the screen size in density-independent units by dividing the pixel dimensions by display
 * density.
 */
using BRINOFEN.Base.Models.Interfaces;

namespace BrivoLin.Droid.Helpers
{
    public class DeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// The cast truncates toward zero: 1920 pixels at density 2.625 gives 731.
        /// </summary>
        public int ScreenHeight => (int)( Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels / Android.App.Application.Context.Resources.DisplayMetrics.Density );
        public int ScreenWidth => (int)(Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels / Android.App.Application.Context.Resources.DisplayMetrics.Density);
    }
}
