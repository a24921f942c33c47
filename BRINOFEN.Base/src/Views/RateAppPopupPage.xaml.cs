/*
 * A plain ContentPage whose constructor only loads its XAML.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class RateAppPopupPage : ContentPage
    {
        public RateAppPopupPage()
        {
            InitializeComponent();
        }
    }
}
