using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// An entry without the platform underline; HintTextColor colours its placeholder.
    /// </summary>
    public class EntryNoUnderline : Entry
    {
        public static readonly BindableProperty HintTextColorProperty = BindableProperty.Create(nameof(HintTextColor), typeof(Color), typeof(EntryNoUnderline), Color.Default);

        public Color HintTextColor
        {
            get => (Color)GetValue(HintTextColorProperty);
            set => SetValue(HintTextColorProperty, value);
        }
    }
}
