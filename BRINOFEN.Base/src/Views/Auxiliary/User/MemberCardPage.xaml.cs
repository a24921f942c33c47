/*
 * Code-behind only; the constructor loads the page's XAML layout.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Views.Auxiliary.User
{
    public partial class MemberCardPage : ContentPage
    {
        public MemberCardPage()
        {
            InitializeComponent();
        }
    }
}
