// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a Forms Application,
// showing its pages and passing the activity lifecycle on as the app's start, sleep and resume.
namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started, asleep;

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

        protected internal override void OnResume()
        {
            base.OnResume();
            if (!asleep) return;
            asleep = false;
            application?.SendResume();
        }

        protected internal override void OnPause() { base.OnPause(); Sleep(); }

        protected internal override void OnStop() { base.OnStop(); Sleep(); }

        void Sleep()
        {
            if (asleep || !started) return;
            asleep = true;
            application?.SendSleep();
        }
    }
}
