// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a Forms Application,
// showing its pages and passing the activity's start on as the app's start.
namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            Forms.Show(application);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (started || application == null) return;
            started = true;
            application.SendStart();
        }
    }
}
