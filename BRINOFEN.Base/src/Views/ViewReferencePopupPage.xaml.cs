/*
 * Code-behind only; its constructor just loads the XAML.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class ViewReferencePopupPage : ContentPage
    {
        public ViewReferencePopupPage()
        {
            InitializeComponent();
        }
    }
}
