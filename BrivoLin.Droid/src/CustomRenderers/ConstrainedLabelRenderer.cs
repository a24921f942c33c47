/*
 * Android renderer for ConstrainedLabel that copies the element's MaxLines onto the native
 * TextView, so a line cap set in shared code takes effect on Android.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BrivoLin.Droid.CustomRenderers;
using Android.Widget;
using BRINOFEN.Base.CustomRenderers;

[assembly: ExportRenderer(typeof(ConstrainedLabel), typeof(ConstrainedLabelRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    public class ConstrainedLabelRenderer : LabelRenderer
    {
        public ConstrainedLabelRenderer(Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            var element = Element as ConstrainedLabel;
            // Nothing is applied unless the element really is a ConstrainedLabel and a native view
            // already exists.
            if (element == null) { return; }

            int maxLines = element.MaxLines;

            if (Control == null) { return; }

            Control.SetMaxLines(maxLines);
        }
    }
}
