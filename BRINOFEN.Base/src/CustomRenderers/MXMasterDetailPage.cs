using BRINOFEN.Base.Events;
using BRINOFEN.Base.Views;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// The root page: the side menu (MenuPage) as Master, and as Detail what navigation puts
    /// there (/MXMasterDetailPage/BaseNavigationPage/MasterCarousel). The menu opens and closes on
    /// ToggleMasterIsPresentedEvent; its swipe works only on the carousel's first page, where it
    /// does not take the carousel's own swipes. A folder or group chosen in the menu or a widget
    /// (ContentMenuNavigation(AndPosition)Event) opens in a new carousel, with the keys that
    /// MasterCarouselViewModel.Initialize reads.
    /// </summary>
    public class MXMasterDetailPage : MasterDetailPage
    {
        private readonly INavigationService _navigationService;

        public MXMasterDetailPage(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            _navigationService = navigationService;
            Master = new MenuPage();
            eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Subscribe(isPresented => IsPresented = isPresented);
            eventAggregator.GetEvent<ToggleIsGestureEnabledEvent>().Subscribe(message => IsGestureEnabled = message.CarouselPosition == 0);
            eventAggregator.GetEvent<ContentMenuNavigationEvent>().Subscribe(message => OpenInCarousel(message.NodeId, message.NodeTitle, "nodeGroupName", message.NodeGroupName));
            eventAggregator.GetEvent<ContentMenuNavigationAndPositionEvent>().Subscribe(message => OpenInCarousel(message.NodeId, message.NodeTitle, "positionNodeId", message.NodeIdForPosition));
        }

        // Only the root page on screen answers; one that navigation has replaced may not be collected yet.
        private async void OpenInCarousel(string nodeId, string nodeTitle, string key, string value)
        {
            if (Application.Current.MainPage != this)
                return;
            var parameters = new NavigationParameters { { "nodeId", nodeId }, { "nodeTitle", nodeTitle } };
            if (value != null)
                parameters.Add(key, value);
            await _navigationService.NavigateAsync("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel", parameters);
        }
    }
}
