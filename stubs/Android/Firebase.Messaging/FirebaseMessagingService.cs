// Stand-in for Firebase.Messaging (Xamarin.Firebase.Messaging): the service base class and the message it receives.
// FirebaseMessagingService.Deliver is what the device does when Firebase Cloud Messaging sends the app a message: it
// makes the app's (the assembly of its Resource class) enabled service filtered for com.google.firebase.MESSAGING_EVENT and hands it the message.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public static void Deliver(RemoteMessage message)
        {
            var service = Android.Content.Res.AppResources.Designer.Assembly.GetTypes()
                .FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttributes(typeof(ServiceAttribute), false).Cast<ServiceAttribute>().Any(s => s.Enabled)
                    && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            if (service == null) throw new InvalidOperationException("The app has no messaging service.");
            ((FirebaseMessagingService)Activator.CreateInstance(service)).OnMessageReceived(message);
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        // A message from the sender, with its notification (null for a data-only message) and data.
        public RemoteMessage(string from, Notification notification, IDictionary<string, string> data)
        {
            From = from;
            this.notification = notification;
            Data = data ?? new Dictionary<string, string>();
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }
}
