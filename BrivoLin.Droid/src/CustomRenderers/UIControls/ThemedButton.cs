/*
 * Registered for every Xamarin.Forms Button. On attach it keeps the text case as written, removes
 * the state-list animator and paints the element's BackgroundColor as a solid native colour. It
 * repaints that colour after every element property change.
 */
using System.ComponentModel;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BrivoLin.Droid.CustomRenderers.UIControls;
using BRINOFEN.Base.Infrastructure;
using Android.Content;
using BRINOFEN.Base.CustomRenderers;

[assembly: ExportRenderer(typeof(Button), typeof(ThemedButton))]
namespace BrivoLin.Droid.CustomRenderers.UIControls
{
    public class ThemedButton : ButtonRenderer
    {
        public ThemedButton(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null)
            {
                // Runs for any property, not just BackgroundColor, so every change resets the
                // background to the solid colour.
                Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if(Control != null)
            {
                Control.SetAllCaps(false);
                // A null animator removes the default press and elevation animation of Material
                // buttons.
                Control.StateListAnimator = null;
                Android.Util.TypedValue outValue = new Android.Util.TypedValue();
                Android.App.Application.Context.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, outValue, true);

                // SetBackgroundColor replaces the native background with a solid colour.
                Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            }
        }
    }
}
