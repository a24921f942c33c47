/*
 * Code-behind that only loads this page's XAML in its constructor.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class LoginWithInAppPurchasePage : ContentPage
    {
        public LoginWithInAppPurchasePage()
        {
            InitializeComponent();
        }
    }
}
