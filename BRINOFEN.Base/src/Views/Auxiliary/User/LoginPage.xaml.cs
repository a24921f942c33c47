/*
 * Code-behind for a login page without a navigation bar that shows two option buttons and
 * highlights one at a time by swapping application-level styles. The constructor looks the buttons
 * up by name and calls SwitchStyle with the Valmemex button so that it starts selected. After
 * that, SwitchStyle moves the selected style to whichever other button is passed to it. The page
 * also sets the shared IsLoginPageOpen property while it is visible.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRINOFEN.Base.ViewModels.Auxiliary.User;

namespace BRINOFEN.Base.Views.Auxiliary.User
{
    public partial class LoginPage : ContentPage
    {
        private Button valmemexButton;
        private Button subscriberButton;
        /// <summary>
        /// Holds the currently selected button; it is null only before the first SwitchStyle call.
        /// </summary>
        private Button lastClickedButton;
        public LoginPage()
        {
            try
            {
                InitializeComponent();
                NavigationPage.SetHasNavigationBar(this, false);

                valmemexButton = this.FindByName<Button>("ValmemexButton");
                subscriberButton = this.FindByName<Button>("SubscriberButton");
                SwitchStyle(valmemexButton, null);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Application.Current.Properties["IsLoginPageOpen"] = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Application.Current.Properties["IsLoginPageOpen"] = false;
        }

        private void SwitchStyle(object sender, System.EventArgs e)
        {
            if (lastClickedButton == null)
            {
                lastClickedButton = (Button)sender;
                lastClickedButton.Style = (Style)Application.Current.Resources["loginPageOptionButtonStyleSelected"];
            }
            // Passing the button that is already selected changes nothing; with Valmemex selected,
            // passing Subscriber gives Valmemex the normal style and Subscriber the selected one.
            if (sender is Button && sender != lastClickedButton)
            {
                lastClickedButton.Style = (Style)Application.Current.Resources["loginPageOptionButtonStyleNormal"];
                lastClickedButton = (Button)sender;
                lastClickedButton.Style = (Style)Application.Current.Resources["loginPageOptionButtonStyleSelected"];
            }
        }

    }
}
