/*
 * Tints the native progress bar once, on attach. The indeterminate drawable takes the background
 * colour and the progress drawable takes the progress colour, both with SrcIn. The bar's vertical
 * scale comes from CornerRadius. Later property changes are not applied here.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using BrivoLin.Droid.CustomRenderers;
using BRINOFEN.Base.CustomRenderers;
using Xamarin.Forms;
using Android.Graphics;
using Android.Views;

[assembly: ExportRenderer(typeof(RoundCornersProgressBar), typeof(RoundCornersProgressBarRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    class RoundCornersProgressBarRenderer : ProgressBarRenderer
    {
        public RoundCornersProgressBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                return;
            }

            if (Control != null)
            {
                UpdateBarColor();
            }            
        }

        void UpdateBarColor()
        {
            // An 'as' cast: any element that is not a RoundCornersProgressBar gives null, and the
            // next line throws.
            var view = Element as RoundCornersProgressBar;
            Xamarin.Forms.Color progressBarColor = view.ProgressColor;
            Xamarin.Forms.Color progressBarBackgroundColor = view.ProgressBackgroundColor;
            Control.IndeterminateDrawable.SetColorFilter(progressBarBackgroundColor.ToAndroid(), PorterDuff.Mode.SrcIn);
            Control.ProgressDrawable.SetColorFilter(progressBarColor.ToAndroid(),PorterDuff.Mode.SrcIn);
            // CornerRadius is used directly as a vertical scale factor. A value of 4 draws the bar
            // four times taller, and 0 collapses it.
            Control.ScaleY = ((float)view.CornerRadius);
        }
    }
}
