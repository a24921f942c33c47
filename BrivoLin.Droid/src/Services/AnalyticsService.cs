/*
 * Sends app events to Firebase Analytics. Each method gets the instance for the application
 * context and maps one AnalyticsEvent onto a bundle. LogCustomEvent uses the event's own name and
 * key. The Push methods use fixed Firebase event names and parameter keys, and skip events whose
 * Key or Value is null. SetUserProperty stores a user property and ignores empty values.
 */
using Firebase.Analytics;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Services.Interfaces;

namespace BrivoLin.Droid.Services
{

    public class AnalyticsService : IAnalytics
    {
        public AnalyticsService()
        {
        }

        /// <summary>
        /// The event is logged under its own EventName with Key as the single parameter name.
        /// Unlike the Push methods, this method does not filter out a null Key or Value.
        /// </summary>
        public void LogCustomEvent(AnalyticsEvent firebaseEvent)
        {
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Android.App.Application.Context);
            Android.OS.Bundle bundle = new Android.OS.Bundle();

            bundle.PutString(firebaseEvent.Key, firebaseEvent.Value);
            firebaseAnalytics.LogEvent(firebaseEvent.EventName, bundle);
        }

        public void PushEvent(AnalyticsEvent firebaseEvent)
        {
            if (firebaseEvent.Key == null || firebaseEvent.Value == null)
            {
                return;
            }
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Android.App.Application.Context);
            Android.OS.Bundle bundle = new Android.OS.Bundle();
            bundle.PutString(firebaseEvent.Key, firebaseEvent.Value);
            // Every event sent here is logged as view_item whatever its EventName, with Key as the
            // parameter name and Value as its value.
            firebaseAnalytics.LogEvent("view_item", bundle);
        }

        public void PushNavigationEvent(AnalyticsEvent firebaseEvent)
        {
            if (firebaseEvent.Key == null || firebaseEvent.Value == null)
            {
                return;
            }
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Android.App.Application.Context);
            Android.OS.Bundle bundle = new Android.OS.Bundle();
            // Key becomes the content type and Value the item id. For example, Key "screen" and
            // Value "Settings" give content_type=screen and item_id=Settings.
            bundle.PutString("content_type", firebaseEvent.Key);
            bundle.PutString("item_id", firebaseEvent.Value);
            firebaseAnalytics.LogEvent("select_content", bundle);

        }

        public void PushLoginEvent(AnalyticsEvent firebaseEvent)
        {
            if (firebaseEvent.Key == null || firebaseEvent.Value == null)
            {
                return;
            }
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Android.App.Application.Context);
            Android.OS.Bundle bundle = new Android.OS.Bundle();
            // Key is sent as item_id and Value as item_name on a login event.
            bundle.PutString("item_id", firebaseEvent.Key);
            bundle.PutString("item_name", firebaseEvent.Value);
            firebaseAnalytics.LogEvent("login", bundle);
        }

        public void PushSearchEvent(AnalyticsEvent firebaseEvent)
        {
            if (firebaseEvent.Key == null || firebaseEvent.Value == null)
            {
                return;
            }
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Android.App.Application.Context);
            Android.OS.Bundle bundle = new Android.OS.Bundle();
            // Only Value is sent, as the search term; Key is checked for null but not logged.
            bundle.PutString("search_term", firebaseEvent.Value);
            firebaseAnalytics.LogEvent("search", bundle);
        }

        public void SetUserProperty(AnalyticsEvent firebaseEvent)
        {
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Android.App.Application.Context);
            // A null or empty Value returns without setting anything; otherwise Key is used as the
            // property name.
            if (string.IsNullOrEmpty(firebaseEvent.Value)) return;
            firebaseAnalytics.SetUserProperty(firebaseEvent.Key, firebaseEvent.Value);
        }

    }
}
