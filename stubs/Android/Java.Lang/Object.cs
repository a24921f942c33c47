// Stand-in for Java.Lang.Object and Java.Lang.ICharSequence (Mono.Android): the root of every Android peer type, here
// a plain .NET object, and Java's char sequence.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object() { }
        protected Object(IntPtr handle, JniHandleOwnership transfer) { }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence { }
}
