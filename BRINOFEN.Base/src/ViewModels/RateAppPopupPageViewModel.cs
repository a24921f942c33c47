/*
 * Both commands feed one handler with an MXConstants answer string; the handler logs the answer,
 * opens the store only for the success constant, then leaves the page.
 */
using System;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    /// <summary>
    /// Asks the user to rate the app. Rating opens the app's store page (resource AppStoreUrl); either
    /// answer is sent to analytics and closes the popup.
    /// </summary>
    public class RateAppPopupPageViewModel : BaseViewModel
    {
        private readonly IAnalytics _analytics;

        public RateAppPopupPageViewModel(INavigationService navigationService, IAnalytics analytics) : base(navigationService)
        {
            _analytics = analytics;
            // AppName must exist in the app resources as a string, or the lookup or the cast
            // throws while the popup is built.
            Title = "Enjoying " + (string)Application.Current.Resources["AppName"] + "?";
            Rate = new DelegateCommand(() => Answer(MXConstants.RATE_APP_SUCCESS));
            Decline = new DelegateCommand(() => Answer(MXConstants.RATE_APP_DECLINED));
        }

        public DelegateCommand Rate { get; set; }
        public DelegateCommand Decline { get; set; }

        private void Answer(string answer)
        {
            // Both answers are logged under the same key "rate_app", before any navigation.
            _analytics.PushEvent(new AnalyticsEvent { Key = "rate_app", Value = answer });
            if (answer == MXConstants.RATE_APP_SUCCESS)
            {
                // AppStoreUrl must be an absolute URI; otherwise the Uri constructor throws and
                // NavigateBack is never reached.
                Device.OpenUri(new Uri((string)Application.Current.Resources["AppStoreUrl"]));
            }
            NavigateBack();
        }
    }
}
