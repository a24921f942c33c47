/*
 * Code-behind only; the settings page is declared in XAML.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
