// Stand-in for FFImageLoading.Views.ImageViewAsync (Xamarin.FFImageLoading, Android): the image view of the
// collection cell; in layouts ffimageloading.views.ImageViewAsync.
using Android.Content;

namespace FFImageLoading.Views
{
    public class ImageViewAsync : Android.Widget.ImageView
    {
        public ImageViewAsync(Context context) : base(context) { }
    }
}
