// Stand-in for Android.Content.Context / ContextWrapper (Mono.Android): the base of the app, activities and services.
namespace Android.Content
{
    public abstract class Context : Java.Lang.Object { }

    public class ContextWrapper : Context { }
}
