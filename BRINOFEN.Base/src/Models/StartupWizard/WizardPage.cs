using Xamarin.Forms;

namespace BRINOFEN.Base.Models.StartupWizard
{
    /// <summary>
    /// One onboarding slide: the image onboarding_{PageNumber}.png on the onboarding background.
    /// </summary>
    public class WizardPage : NodeBase
    {
        public int PageNumber { get; set; }

        public override View LoadSelf()
        {
            return new Image
            {
                Source = $"onboarding_{PageNumber}.png",
                Aspect = Aspect.AspectFit,
                BackgroundColor = (Color)Application.Current.Resources["onboardingScreensBackgroundColor"]
            };
        }
    }
}
