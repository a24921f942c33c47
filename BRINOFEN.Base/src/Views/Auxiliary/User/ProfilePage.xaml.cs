/*
 * Code-behind for a profile page that only loads its XAML, catching and ignoring any exception
 * thrown while doing so.
 */
using BRINOFEN.Base.ViewModels.Auxiliary.User;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views.Auxiliary.User
{
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
