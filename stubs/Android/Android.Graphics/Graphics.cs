// Stand-in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): colours (ARGB), typefaces made from the
// app's font assets, and the drawables the renderers set (a colour, a shape with colour and corners).
using System;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) => this.argb = argb;
        public Color(byte r, byte g, byte b, byte a) => argb = a << 24 | r << 16 | g << 8 | b;

        public static Color Transparent => new Color(0);
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static implicit operator int(Color color) => color.argb;
        public override string ToString() => $"#{argb:X8}";
    }

    public enum TypefaceStyle { Normal, Bold, Italic, BoldItalic }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string asset) => Asset = asset;

        // The font asset it was made from.
        public string Asset { get; }

        // Reads the font from the app's assets; a missing one fails as on Android.
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            try { mgr.Open(path).Dispose(); }
            catch (System.IO.IOException e) { throw new InvalidOperationException("Font asset not found " + path, e); }
            return new Typeface(path);
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode() { }
            public static Mode SrcIn { get; } = new Mode();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        // The colour of the colour filter set, if any.
        public Color? ColorFilterColor { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilterColor = color;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) => Color = color;
        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }
        public float CornerRadius { get; private set; }

        public void SetColor(int argb) => Color = new Color(argb);
        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }
}
