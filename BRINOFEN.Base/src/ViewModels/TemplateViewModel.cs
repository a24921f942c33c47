/*
 * Backs a template page whose commands do not navigate themselves but publish Prism events through
 * the injected event aggregator. Tapping an item publishes a content navigation message carrying
 * the tapped id and the app name as title, and the toggle command publishes
 * ToggleMasterIsPresentedEvent. The constructor also records once whether the device is a tablet.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;

namespace BRINOFEN.Base.ViewModels
{
    public class TemplateViewModel : BRINOFEN.Base.ViewModels.MasterDetailRoot.BaseViewModel
    {
        #region Construction

        private IEventAggregator _eventAggregator;

        public bool IsPhone { get; set; }
        public bool IsTablet { get; set; }

        public TemplateViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
            : base(navigationService)
        {
            _eventAggregator = eventAggregator;

            TemplateItemTapped = new DelegateCommand<string>(DoTemplateItemTapped);
            ToggleMasterIsPresented = new DelegateCommand(DoToggleMasterIsPresented);
           
            // Idiom is read only here, and any idiom other than Tablet counts as a phone, so
            // exactly one of the two flags is true.
            if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet)
            {
                this.IsPhone  = false;
                this.IsTablet = true;
            }
            else
            {
                this.IsPhone  = true;
                this.IsTablet = false;
            }
        }

        #endregion

        #region Properties

        public DelegateCommand<string> TemplateItemTapped { get; set; }

        public DelegateCommand ToggleMasterIsPresented { get; set; }

        #endregion

        #region Methods

        private void DoTemplateItemTapped(string id)
        {
            // The title is always the AppName application resource, whatever id was tapped.
            var title = (string)Xamarin.Forms.Application.Current.Resources["AppName"];
            var msg = new ContentNavigationMessage { NodeId = id, NodeTitle = title };
            _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(msg);
        }

        private void DoToggleMasterIsPresented()
        {
            // The payload is always true, so the event carries no show or hide state of its own.
            _eventAggregator.GetEvent<ToggleMasterIsPresentedEvent>().Publish(true);
        }

        #endregion
    }
}
