/*
 * Replaces the renderer for every NavigationPage. Each time the element changes, it adjusts the
 * hosting activity's action bar so the icon becomes a transparent drawable and the title stays
 * shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BrivoLin.Droid.CustomRenderers;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(CustomNavigationPageRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    /// <summary>
    /// Renders every NavigationPage, the app's BaseNavigationPage among them.
    /// </summary>
    class CustomNavigationPageRenderer : NavigationRenderer
    {
        public CustomNavigationPageRenderer(Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);

            // The renderer's Context is cast directly to Activity, so a context that is not an
            // activity throws InvalidCastException. The action bar itself may be null, hence the
            // check.
            var actionBar = ((Android.App.Activity)Context).ActionBar;
            if (actionBar != null)
            {
                // Setting a transparent ColorDrawable as the icon leaves nothing visible in the
                // icon position.
                actionBar.SetIcon(new Android.Graphics.Drawables.ColorDrawable(Color.Transparent.ToAndroid()));
                actionBar.SetDisplayShowTitleEnabled(true);
            }
        }
    }
}
