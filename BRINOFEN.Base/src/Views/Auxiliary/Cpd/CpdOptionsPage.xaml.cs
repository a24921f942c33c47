/*
 * Code-behind for an Rg.Plugins.Popup page; all of its content comes from its compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views.Auxiliary.Cpd
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CpdOptionsPage : PopupPage
    {
        public CpdOptionsPage()
        {
            InitializeComponent();
        }
    }
}
