// Stand-in for Android.Runtime (Mono.Android): the Java peer interface that Java.Lang.Object implements.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }
}
