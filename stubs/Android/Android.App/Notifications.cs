// Stand-in for Android.App's services and notifications and Android.Content.Intent (Mono.Android): Service and its
// manifest attributes, intents with their extras, pending intents (kept by the device, as Android keeps them),
// notifications built with Notification.Builder, and the device's notification manager, which shows each notification
// on the device's screen (the console) and keeps the ones showing, a new one replacing the one of the same id.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    public class Service : ContextWrapper { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000, OneShot = 0x40000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        // The device's pending intents, by request code, activity and flags (UpdateCurrent aside).
        static readonly Dictionary<(int, Type, PendingIntentFlags), PendingIntent> device = new Dictionary<(int, Type, PendingIntentFlags), PendingIntent>();

        PendingIntent(Intent intent, PendingIntentFlags flags) { Intent = intent; Flags = flags; }

        // The activity intent it starts when used, and how.
        public Intent Intent { get; private set; }
        public PendingIntentFlags Flags { get; }

        // As Android does: asked again for the same one, the device gives back the one it holds, with its old extras
        // unless UpdateCurrent gives it the new intent's.
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (device)
            {
                var key = (requestCode, intent.Component, flags & ~PendingIntentFlags.UpdateCurrent);
                if (!device.TryGetValue(key, out var pending)) device[key] = pending = new PendingIntent(intent, flags);
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) pending.Intent = intent;
                return pending;
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
        public int SmallIcon { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly NotificationManager device = new NotificationManager();
        readonly Dictionary<int, Notification> active = new Dictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => device;

        // The notifications showing, by id.
        public IReadOnlyDictionary<int, Notification> ActiveNotifications { get { lock (active) return new Dictionary<int, Notification>(active); } }

        public void Notify(int id, Notification notification)
        {
            lock (active) active[id] = notification;
            var intent = notification.ContentIntent?.Intent;
            var icon = Android.Content.Res.AppResources.Name("Drawable", notification.SmallIcon);
            Console.WriteLine($"[notification {id}] {notification.Title}: {notification.Text} (icon {icon}" +
                (intent == null ? ")" : $"; tap opens {intent.Component.Name}{string.Concat(intent.Extras.Select(e => $" {e.Key}={e.Value}"))})"));
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000 }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type) => Component = type;

        // The activity class it starts.
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        internal IReadOnlyDictionary<string, string> Extras => extras;

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}
