/*
 * Shows a wizard carousel during initial data loading, forwards each selected carousel position to
 * its view model, and detaches that handler when the page disappears.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;

namespace BRINOFEN.Base.Views.MasterDetailRoot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitialDataLoadingPage : ContentPage
    {
        public InitialDataLoadingPageViewModel ViewModel { get; set; }
        private EventHandler<int> onPositionSelected;

        public InitialDataLoadingPage()
        {
            try
            {
                InitializeComponent();
                // Read right after InitializeComponent, so it holds whatever BindingContext the
                // XAML set; a context of another type makes the cast throw.
                ViewModel = (InitialDataLoadingPageViewModel)this.BindingContext;
                onPositionSelected = (sender, args) =>
                {
                    ViewModel?.HandlePositionChanged(args);
                };
                wizardCarousel.PositionSelected += onPositionSelected;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        protected override void OnDisappearing()
        {
            // Removes the same delegate instance stored in onPositionSelected, which is why the
            // handler is kept in a field.
            wizardCarousel.PositionSelected -= onPositionSelected;
        }
    }
}
