/*
 * Turns a Xamarin.Forms view into an Android ViewGroup laid out at a given rectangle, and defines
 * a Java-side holder for a binding context. It also declares a pager contract that can switch
 * paging on or off and take a carousel element. ToAndroid first creates and attaches a renderer,
 * then sizes the Forms view and the native group to the same rectangle.
 */
namespace BrivoLin.Droid.CustomRenderers.CarouselViewControl
{
    using Android.Views;

    #region SpecialAdapterCode

    public static class ViewExtensions
    {
        public static ViewGroup ToAndroid(this Xamarin.Forms.View view, Xamarin.Forms.Rectangle size)
        {
            Xamarin.Forms.Platform.Android.Platform.SetRenderer(view, Xamarin.Forms.Platform.Android.Platform.CreateRenderer(view));
            var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(view);
            var viewGroup = renderer.ViewGroup;
            renderer.Tracker.UpdateLayout();
            // Width and height are truncated to whole pixels, so 320.7 becomes 320. The Forms
            // layout on the next lines still gets the unrounded rectangle.
            var layoutParams = new ViewGroup.LayoutParams((int)size.Width, (int)size.Height);
            viewGroup.LayoutParameters = layoutParams;
            view.Layout(size);
            viewGroup.Layout(0, 0, (int)size.Width, (int)size.Height);
            return viewGroup;
        }
    }

    public class Tag : Java.Lang.Object
    {
        public object BindingContext { get; set; }
    }

    #endregion

}

namespace BrivoLin.Droid
{
    public interface IViewPager
    {
        void SetPagingEnabled(bool enabled);
        void SetElement(BRINOFEN.Base.CarouselViewControl element);
    }
}
