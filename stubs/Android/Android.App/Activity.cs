// Stand-in for Android.App.Activity, ActionBar and Instrumentation (Mono.Android): the activity lifecycle callbacks,
// which the OS (here the host or a test, through Instrumentation) calls in order, and its theme.
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        // MainTheme (NoActionBar) gives the activity no framework action bar: Forms draws its own.
        public ActionBar ActionBar => null;

        internal override string ThemeStyle => GetType().GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>().FirstOrDefault()?.Theme ?? base.ThemeStyle;

        // protected internal so Instrumentation can call them; subclasses elsewhere override them as protected.
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract void SetIcon(Drawable icon);
        public abstract void SetDisplayShowTitleEnabled(bool showTitle);
    }

    public class Instrumentation : Java.Lang.Object
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
        public void CallActivityOnStart(Activity activity) => activity.OnStart();
        public void CallActivityOnResume(Activity activity) => activity.OnResume();
    }
}
