/*
 * Code-behind only; the constructor loads the page's XAML.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class SearchPage : ContentPage
    {
        public SearchPage()
        {
            InitializeComponent();
        }
    }
}
