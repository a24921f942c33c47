// Stand-in for Android.Text.InputTypes (Mono.Android): the input type flags the entry renderer sets.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes { TextVariationPassword = 0x80, TextFlagNoSuggestions = 0x80000 }
}
