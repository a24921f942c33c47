using BRINOFEN.Base.Models.Analytic;

namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// Platform analytics; each kind of event is logged under its own name.
    /// </summary>
    public interface IAnalytics
    {
        void LogCustomEvent(AnalyticsEvent analyticsEvent);
        void PushEvent(AnalyticsEvent analyticsEvent);
        void PushNavigationEvent(AnalyticsEvent analyticsEvent);
        void PushLoginEvent(AnalyticsEvent analyticsEvent);
        void PushSearchEvent(AnalyticsEvent analyticsEvent);
        void SetUserProperty(AnalyticsEvent analyticsEvent);
    }
}
