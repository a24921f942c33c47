/*
 * Code-behind only; the page's content is declared in XAML.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class ManageLocalDownloads : ContentPage
    {
        public ManageLocalDownloads()
        {
            InitializeComponent();
        }
    }
}
