/*
 * Gives the native control of a RoundedCornerButton the RoundButton drawable as its background and
 * keeps its text case as written. This is done once, when the element is attached.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BrivoLin.Droid.CustomRenderers;
using BRINOFEN.Base.CustomRenderers;
[assembly: ExportRenderer(typeof(RoundedCornerButton), typeof(RoundedCornerButtonRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    public class RoundedCornerButtonRenderer : ButtonRenderer
    {
        public RoundedCornerButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.SetBackgroundResource(Resource.Drawable.RoundButton);
                Control.SetAllCaps(false);
            }
        }
    }
}
