// Stand-in for Android.Widget (Mono.Android): the widgets the renderers and the collection cell use, keeping what is
// set on them (text, typeface, lines, hint colour, input type, image).
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public Typeface Typeface { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public int CurrentHintTextColor { get; private set; }
        public InputTypes InputType { get; private set; }
        public bool IsAllCaps { get; private set; }

        /// <summary>
        /// The style is ignored and only the typeface is kept, whereas Android applies the style
        /// and fakes bold or italic where the typeface lacks it.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
        public void SetRawInputType(InputTypes type) => InputType = type;
        public void SetAllCaps(bool allCaps) => IsAllCaps = allCaps;
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Android.Net.Uri ImageUri { get; private set; }

        /// <summary>
        /// Only keeps the URI; nothing is loaded from it or drawn.
        /// </summary>
        public void SetImageURI(Android.Net.Uri uri) => ImageUri = uri;
    }

    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }

    public class ListView : ViewGroup { public ListView(Context context) : base(context) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public Drawable IndeterminateDrawable { get; } = new GradientDrawable();
        public Drawable ProgressDrawable { get; } = new GradientDrawable();
    }
}
