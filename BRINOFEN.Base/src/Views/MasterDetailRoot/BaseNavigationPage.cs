using Xamarin.Forms;

namespace BRINOFEN.Base.Views.MasterDetailRoot
{
    /// <summary>
    /// The navigation page of the master-detail Detail; pages navigated to from the carousel are
    /// pushed on it. Its view model is BaseNavigationPageViewModel.
    /// </summary>
    public class BaseNavigationPage : NavigationPage
    {
    }
}
