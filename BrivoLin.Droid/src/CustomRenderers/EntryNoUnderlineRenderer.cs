/*
 * Android renderer for EntryNoUnderline that gives the native field a transparent background, the
 * element's hint colour, fixed padding and a no-suggestion input type. For password entries it
 * also loads a font asset. That font is set again after every element property change while
 * IsPassword is true.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BrivoLin.Droid.CustomRenderers;
using Android.Text;
using Android.Graphics.Drawables;
using Android.Content;
using BRINOFEN.Base.CustomRenderers;
using Xamarin.Forms.Internals;
using Android.Graphics;

[assembly: ExportRenderer(typeof(EntryNoUnderline), typeof(EntryNoUnderlineRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    class EntryNoUnderlineRenderer : EntryRenderer
    {
        public EntryNoUnderlineRenderer(Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            var element = Element as EntryNoUnderline;
            // The element is read without a null check, so this renderer expects to receive only
            // EntryNoUnderline elements.
            Xamarin.Forms.Color hintTextColor = element.HintTextColor;

            if (Control != null)
            {
                // A transparent GradientDrawable replaces the default EditText background, which
                // is what draws the underline.
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor((int)Android.Graphics.Color.Transparent);
                Control.SetBackground(gd);
                Control.SetRawInputType(Android.Text.InputTypes.TextFlagNoSuggestions);
                Control.SetHintTextColor(hintTextColor.ToAndroid());
                // Android padding is in raw pixels, not density-independent units: 7 left and
                // right, 20 top and bottom.
                Control.SetPadding(7, 20, 7, 20);

                if (element.IsPassword == true)
                {
                    // native code
                    Typeface typeface = Typeface.CreateFromAsset(Context.Assets, "Fonts/OpenSans-Light.ttf");
                    Control.SetTypeface(typeface, TypefaceStyle.Normal);
                }
               

                // This call runs for every entry after the IsPassword branch, and its value
                // replaces the one set by the earlier SetRawInputType call.
                Control.SetRawInputType(Android.Text.InputTypes.TextFlagNoSuggestions | Android.Text.InputTypes.TextVariationPassword);
            }
        }

      

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Element is cast directly, and the typeface asset is loaded again on each property
            // change while IsPassword is true.
            if (((EntryNoUnderline)Element).IsPassword == true)
            {
                // native code
                Typeface typeface = Typeface.CreateFromAsset(Context.Assets, "Fonts/OpenSans-Light.ttf");
                Control.SetTypeface(typeface, TypefaceStyle.Normal);
            }

        }
    }
}
