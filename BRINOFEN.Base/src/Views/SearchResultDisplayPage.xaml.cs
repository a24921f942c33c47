using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class SearchResultDisplayPage : ContentPage
    {
        public SearchResultDisplayPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While this page is on screen the carousel leaves its article links (video, gallery, web
        /// content) to this page's view model.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Application.Current.Properties["IsSearchResultDisplayPageOpen"] = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Application.Current.Properties["IsSearchResultDisplayPageOpen"] = false;
        }
    }
}
