/*
 * Menu page that takes its background from app resources and hides its navigation bar on tablets.
 * It hands each selected menu section to the view model's ItemClicked command and then clears the
 * list selection.
 */
using System;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Models.Menu;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.Menu;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public MenuPageViewModel ViewModel => BindingContext as MenuPageViewModel;

        public MenuPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
                throw;
            }

            On<iOS>().SetUseSafeArea(true);
            // The key must exist in the application resource dictionary, or the lookup throws
            // while the page is being built.
            BackgroundColor = (Color)Application.Current.Resources["menuBackgroundColor"];
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            menuItems.ItemSelected += (sender, e) =>
            {
                // Only section groupings run the command. Clearing the selection afterwards raises
                // ItemSelected again with null, which fails this type test and runs nothing.
                if (e.SelectedItem is Models.Structure.Grouping<SelectCategoryViewModel, ExpandableMenuItem>)
                {
                    Models.Structure.Grouping<SelectCategoryViewModel, ExpandableMenuItem> selectedSection = e.SelectedItem as Models.Structure.Grouping<SelectCategoryViewModel, ExpandableMenuItem>;
                    ViewModel.ItemClicked.Execute(selectedSection);
                    ScrollMenuToCurrentItem(null);
                }
                else
                {
                    var selectedMenuItem = e.SelectedItem as ExpandableMenuItem;
                }
            };
        }

        private void ScrollMenuToCurrentItem(ContentNavigationMessage message)
        {
            // Clearing SelectedItem lets the same section be picked again; the message argument is
            // not read.
            menuItems.SelectedItem = null;
        }
    }
}
