/*
 * Adds two bindable values to the standard ProgressBar: ProgressBackgroundColor, default
 * Color.Default, and CornerRadius, default 0. The class only stores them for the platform renderer
 * to read.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// A progress bar with a track colour; its renderer scales the bar's height by CornerRadius.
    /// </summary>
    public class RoundCornersProgressBar : ProgressBar
    {
        public static readonly BindableProperty ProgressBackgroundColorProperty = BindableProperty.Create(nameof(ProgressBackgroundColor), typeof(Color), typeof(RoundCornersProgressBar), Color.Default);
        /// <summary>
        /// The default is written 0d because BindableProperty.Create rejects a default whose type
        /// does not match the double return type, and an int 0 would fail.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(RoundCornersProgressBar), 0d);

        public Color ProgressBackgroundColor
        {
            get => (Color)GetValue(ProgressBackgroundColorProperty);
            set => SetValue(ProgressBackgroundColorProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
