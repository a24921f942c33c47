/*
 * Registers a renderer for MXMasterDetailPage that adds nothing to MasterDetailRenderer, so the
 * page is drawn as a standard master-detail page on Android.
 */
using Android.Content;
using BRINOFEN.Base.CustomRenderers;
using BrivoLin.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MXMasterDetailPage), typeof(MXMasterDetailPageRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    class MXMasterDetailPageRenderer : MasterDetailRenderer
    {
        public MXMasterDetailPageRenderer(Context context) : base(context)
        {
        }
    }
}
