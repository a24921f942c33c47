// Stand-in for Java.Lang.Object (Mono.Android): the root of every Android peer type; here a plain .NET object.
using System;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }
}
