/*
 * Hosts a carousel page with a custom navigation bar that slides in and out. Carousel position
 * changes and scroll messages from ArticleHtml both drive the show and hide animations, and the
 * view model's HasNavigationBar flag records whether the bar is showing. Appearing subscribes the
 * view model's content events and the scroll message, and disappearing undoes both and clears
 * ToggleMasterIsPresented. Size changes pass the new height to the view model and ask it to
 * reload. The back button returns to the first slide before leaving.
 */
using System;

using Prism.Ioc;

using BRINOFEN.Base.Models;
using BRINOFEN.Base.Models.Interfaces;
using BRINOFEN.Base.Models.Structure;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace BRINOFEN.Base.Views
{
    public partial class MasterCarousel : ContentPage
    {
        private double _width;
        private double _height;
        private EventHandler<int> onPositionSelected;
        private IDeviceInfo _deviceInfo;

        public MasterCarouselViewModel ViewModel => BindingContext as MasterCarouselViewModel;

        public MasterCarousel(IDeviceInfo deviceInfo)
        {
            try
            {
                InitializeComponent();
                On<iOS>().SetUseSafeArea(true);
                _deviceInfo = deviceInfo;
                NavigationPage.SetBackButtonTitle(this, "");
                masterCarousel.PositionSelected -= onPositionSelected;
                // Every position change goes to the view model; on iOS, arriving at slide 0 also
                // shows the bar.
                onPositionSelected = (sender, args) =>
                {
                    ViewModel?.HandlePositionChanged(args);
                    if (args == 0 && Device.RuntimePlatform == Device.iOS)
                    {
                        ShowNavigationBar();
                    }
                };
                masterCarousel.PositionSelected += onPositionSelected;
            }
            catch (System.Exception)
            {
            }
        }

        private void ShowNavigationBar()
        {
            // HasNavigationBar guards the animation, so a bar that is already shown is not
            // animated again; the flag flips before the animation starts.
            if (!ViewModel.HasNavigationBar)
            {
                ViewModel.HasNavigationBar = !ViewModel.HasNavigationBar;
                Animation animationShow = new Animation(v => mxNavigaitonBar.HeightRequest = v, 0, 61);
                // Runs once because repeat returns false, ticking every 16 ms for 350 ms from
                // height 0 to 61; the finished callback pins the height at exactly 61.
                animationShow.Commit(this, "SimpleAnimationShow", 16, 350, Easing.SinInOut, (v, c) => mxNavigaitonBar.HeightRequest = 61, () => false);
            }
        }

        private void HideNavigationBar()
        {
            // Mirror of the show path: it only runs while the bar is shown, animates 61 down to 0,
            // and pins the height at 0 when done.
            if (ViewModel.HasNavigationBar)
            {
                ViewModel.HasNavigationBar = !ViewModel.HasNavigationBar;
                Animation animationHide = new Animation(v => mxNavigaitonBar.HeightRequest = v, 61, 0);
                animationHide.Commit(this, "SimpleAnimationHide", 16, 350, Easing.SinInOut, (v, c) => mxNavigaitonBar.HeightRequest = 0, () => false);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.SubscribeContentEvents();
            // A true payload from an ArticleHtml sender shows the bar and false hides it; this
            // subscription is paired with the unsubscribe in OnDisappearing.
            MessagingCenter.Subscribe<ArticleHtml, bool>(this, "ScrollMessage", (sender, showCustonNavBar) =>
            {
                if (showCustonNavBar)
                {
                    ShowNavigationBar();
                }
                else
                {
                    HideNavigationBar();
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (ViewModel != null)
            {
                ViewModel.UnsubscribeEvents();
            }
            MessagingCenter.Unsubscribe<ArticleHtml, bool>(this, "ScrollMessage");
            if (ViewModel != null)
            {
                ViewModel.ToggleMasterIsPresented = null;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Acts only when both dimensions differ from the stored ones, as on a rotation from
            // 400×800 to 800×400; a change in just one dimension is not forwarded.
            if (_width != width && _height != height)
            {
                _width = width;
                _height = height;
                if (ViewModel != null)
                {
                    ViewModel.SetCarouselHeight(_height);
                    ViewModel.ReloadOnRotate();
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press in every case: slide 0 goes to the root, and any
            // other slide resets to slide 0.
            if (ViewModel.Position == 0)
            {
                ViewModel?.GoToRoot();
            }
            else
            {
                ViewModel.Position = 0;
            }
            return true;
        }
    }
}
