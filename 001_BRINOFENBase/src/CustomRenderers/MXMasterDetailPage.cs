using BRINOFEN.Base.Events;
using BRINOFEN.Base.Views;
using Prism.Events;
using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// The root page: the side menu (MenuPage) as Master, and as Detail what navigation puts
    /// there (/MXMasterDetailPage/BaseNavigationPage/MasterCarousel). The menu opens and closes on
    /// ToggleMasterIsPresentedEvent; its swipe works only on the carousel's first page, where it
    /// does not take the carousel's own swipes.
    /// </summary>
    public class MXMasterDetailPage : MasterDetailPage
    {
        public MXMasterDetailPage(IEventAggregator eventAggregator)
        {
            Master = new MenuPage();
            eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Subscribe(isPresented => IsPresented = isPresented);
            eventAggregator.GetEvent<ToggleIsGestureEnabledEvent>().Subscribe(message => IsGestureEnabled = message.CarouselPosition == 0);
        }
    }
}
