/*
 * Gives sizes that depend on the device idiom. Tablets get 32 for icons and 50 for the navigation
 * bar; phones and every other idiom get 26 and 40. The idiom is checked again on each read.
 */
using Xamarin.Forms;

namespace BRINOFEN.Base.Infrastructure
{
    public class UISettings
    {
        public float AppIconsSize
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    return 32;
                }
                return 26;
            }
        }

        public float NavigationBarHeight
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    return 50;
                }
                return 40;
            }
        }
    }
}
