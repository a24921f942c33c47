using System.Collections.Generic;
using Android.App;
using Android.Content;
using Firebase.Messaging;

namespace BrivoLin.Droid.Services
{


    [Service(Enabled = true, Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        public override void OnMessageReceived(RemoteMessage message)
        {
            // A data-only message has no notification part (GetNotification() is null); its data is
            // still shown and handed on, with no title or body.
            base.OnMessageReceived(message);
            // Handle notification
            Android.Util.Log.Debug(TAG, "From: " + message.From);
            Android.Util.Log.Debug(TAG, "Notification Message Body: " + message.GetNotification()?.Body);
            // Handle data

            SendNotification(message.GetNotification()?.Body, message.Data, message.GetNotification()?.Title);
        }


        void SendNotification(string messageBody, IDictionary<string, string> data, string title)
        {
            // Every data pair is copied into the intent extras so MainActivity can read the
            // payload when tapped.
            var intent = new Intent(this, typeof(MainActivity));
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }
            // ClearTop reuses an existing MainActivity instead of stacking a new one.
            intent.AddFlags(ActivityFlags.ClearTop);
            // Request code 0 and OneShot mean the pending intent works for a single tap; UpdateCurrent
            // gives a pending intent not yet tapped this message's extras.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            var notificationBuilder = new Notification.Builder(this)
                .SetSmallIcon(BrivoLin.Droid.Resource.Drawable.firebase_icon)
                .SetContentTitle(title)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);

            // Fixed id 0 makes each new message replace the previous notification instead of
            // adding one.
            notificationManager.Notify(0, notificationBuilder.Build());
        }
    }
}
