using System;
using Android.App;
using Android.OS;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoLin.Tests
{
    public class NavigationTests
    {
        class HomePage : ContentPage { }
        class NoConnectionPage : ContentPage { }

        class ShellApp : PrismApplication
        {
            protected override void RegisterTypes(IContainerRegistry containerRegistry)
            {
                containerRegistry.RegisterForNavigation<NavigationPage>("BaseNavigationPage");
                containerRegistry.RegisterForNavigation<HomePage, BaseViewModel>("HomePage");
                containerRegistry.RegisterForNavigation<NoConnectionPage, NoConnectionPageViewModel>("NoConnectionPage");
            }

            protected override async void OnInitialized() => await NavigationService.NavigateAsync("BaseNavigationPage/HomePage");
        }

        class ShellActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                LoadApplication(new ShellApp());
            }
        }

        [Fact]
        public void NavigateCommandOpensTheNamedPage()
        {
            new Instrumentation().CallActivityOnCreate(new ShellActivity(), null);
            Assert.True(Forms.RunMainLoopUntil(() => Forms.CurrentPage is HomePage, TimeSpan.FromSeconds(5)));

            ((BaseViewModel)Forms.CurrentPage.BindingContext).NavigateCommand.Execute("NoConnectionPage");

            Assert.True(Forms.RunMainLoopUntil(() => Forms.CurrentPage is NoConnectionPage, TimeSpan.FromSeconds(5)));
            Assert.IsType<NoConnectionPageViewModel>(Forms.CurrentPage.BindingContext);
            Assert.Equal(new[] { "HomePage", "NoConnectionPage" }, System.Linq.Enumerable.Select(((NavigationPage)Xamarin.Forms.Application.Current.MainPage).Navigation.NavigationStack, p => p.GetType().Name));
        }
    }
}
