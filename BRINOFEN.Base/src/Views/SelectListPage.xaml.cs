/*
 * Code-behind for the option list. OnItemTapped casts BindingContext to SelectListPageViewModel
 * and the tapped item to SelectListItem, so any other type in either place throws
 * InvalidCastException.
 */
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectListPage : ContentPage
    {
        public SelectListPage()
        {
            InitializeComponent();
        }

        // The tapped option goes back to the form.
        private void OnItemTapped(object sender, ItemTappedEventArgs e) =>
            ((SelectListPageViewModel)BindingContext).DoItemSelected((SelectListItem)e.Item);
    }
}
