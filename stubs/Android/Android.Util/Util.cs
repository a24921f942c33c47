// Stand-in for Android.Util (Mono.Android): TypedValue (a resolved theme attribute), IAttributeSet and Log, which
// writes to the device's log, here the console.
using System;

namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        internal string Value { get; set; }
    }

    public interface IAttributeSet { }

    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.WriteLine($"D/{tag}: {msg}");
            return msg.Length;
        }
    }
}
