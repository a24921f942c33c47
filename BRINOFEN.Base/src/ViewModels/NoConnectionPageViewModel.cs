/*
 * View model for the no-connection page; it holds no state.
 */
using Prism.Mvvm;

namespace BRINOFEN.Base.ViewModels
{
    public class NoConnectionPageViewModel : BindableBase
    {
        public NoConnectionPageViewModel()
        {
        }
    }
}
