/*
 * Passes the web view's Navigating URL and its Navigated event to the view model. The as-cast with
 * ?. skips both when BindingContext is unset or of another type.
 */
using BRINOFEN.Base.ViewModels.Web;
using Xamarin.Forms;

namespace BRINOFEN.Base.Views.Web
{
    public partial class ExternalWebContentPage : ContentPage
    {
        public ExternalWebContentPage()
        {
            InitializeComponent();
            webView.Navigating += (sender, e) => (BindingContext as ExternalWebContentPageViewModel)?.DoWebViewNavigating(e.Url);
            webView.Navigated += (sender, e) => (BindingContext as ExternalWebContentPageViewModel)?.DoWebViewNavigated();
        }
    }
}
