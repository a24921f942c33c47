// Stand-in for Android.App.Application (Mono.Android): the process-wide application and its static Context.
using Android.Content;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Context context;

        // The application context; the host (playing the OS) may set its own before the activity starts.
        public static Context Context { get => context ?? (context = new Application()); set => context = value; }
    }
}
