/*
 * Code-behind only: the constructor loads the page's XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views.Auxiliary.Cpd
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class McqPage : ContentPage
    {
        public McqPage()
        {
            InitializeComponent();
        }
    }
}
