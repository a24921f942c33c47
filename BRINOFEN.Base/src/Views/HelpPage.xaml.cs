/*
 * Code-behind only; everything on the page is defined in XAML.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }
    }
}
