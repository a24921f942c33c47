/*
 * Renders MXNonScrollListView as a normal ListView with both scroll bars hidden. Scrolling itself
 * is not changed. Nothing is done while no native control exists.
 */
using Android.Content;
using BrivoLin.Droid.CustomRenderers;
using BRINOFEN.Base.CustomRenderers;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MXNonScrollListView), typeof(NonScrollableListViewRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    public class NonScrollableListViewRenderer : ListViewRenderer
    {
        public NonScrollableListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                return;
            }

            Control.VerticalScrollBarEnabled = false;
            Control.HorizontalScrollBarEnabled = false;
        }
    }
}
