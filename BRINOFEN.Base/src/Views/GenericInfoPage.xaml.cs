/*
 * The constructor only loads the XAML; no behaviour is added in code.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    public partial class GenericInfoPage : ContentPage
    {
        public GenericInfoPage()
        {
            InitializeComponent();
        }
    }
}
