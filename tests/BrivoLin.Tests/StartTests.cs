/*
 * xUnit tests that run the app on a TestDevice and wait with RunUntil until Forms reaches a page
 * or state, then check the shown pages, the navigation path, view models and the MXRepo
 * repository. They cover a first start online, starts with no network and with a server that never
 * answers, a second start that refreshes content, and the onboarding slides.
 */
using System.Linq;
using BRINOFEN.Base;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.Views;
using BRINOFEN.Base.Views.MasterDetailRoot;
using Prism.Navigation;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BrivoLin.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchOnlineDownloadsTheInitialPackAndOpensTheRoot()
        {
            new TestDevice().Start();

            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            // The loading page must be the first page shown, before the app moves on to the
            // carousel.
            Assert.Equal("InitialDataLoadingPage", Forms.ShownPages.First());
            Assert.Equal("app-id-placeholder", MXRepo.Repository.GetRootNodeId().ToLower());
            Assert.Equal("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel", new PageNavigationService().GetNavigationUriPath());
            Assert.IsType<MasterCarouselViewModel>(Forms.CurrentPage.BindingContext);
        }

        [Fact]
        public void StartWithNoNetworkGoesToTheRootWithoutADownload()
        {
            new TestDevice().Start(online: false);

            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            // With no network the app still reaches the carousel but has no root node.
            Assert.True(string.IsNullOrEmpty(MXRepo.Repository.GetRootNodeId()));

            // Nothing listens on port 1, so the download attempt fails and the app must still end
            // up on the carousel.
            new TestDevice().Start(server: "http://127.0.0.1:1"); // online, but no server answers: the download gives up
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel, 40);
            Assert.True(string.IsNullOrEmpty(MXRepo.Repository.GetRootNodeId()));
        }

        [Fact]
        public void LaterStartWithContentUpdatesThroughTheUpdatesPack()
        {
            var device = new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            const string spring = "3f2b8c1e-6a4d-4e8b-9c2f-1a7d5e9b0c41", old = "2000-01-01 00:00:00.0000000";
            // Marks one folder as downloaded with an old timestamp, so the second Start on the
            // same device has stale content to update.
            MXRepo.Repository.ExecuteSQLCommand($"UPDATE Folder SET IsDownloaded = 1, UpdatedTimeStamp = '{old}' WHERE Id = '{spring}'");
            Assert.Contains(MXRepo.Repository.GetFoldersWithTimeStampsByParent(), f => f.Key == spring && f.Value == old);

            device.Start();

            // Passes only once that folder's timestamp differs from old, which shows the second
            // start rewrote it.
            TestDevice.RunUntil(() => MXRepo.Repository.GetFoldersWithTimeStampsByParent().Any(f => f.Key == spring && f.Value != old));
        }

        [Fact]
        public void OnboardingSlidesGoNextThenCloseBackToTheCarousel()
        {
            new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);

            ((BaseViewModel)Forms.CurrentPage.BindingContext).NavigateCommand.Execute("InitialDataLoadingPage?showOnboardingScreens=True");
            TestDevice.RunUntil(() => Forms.CurrentPage is InitialDataLoadingPage);
            var onboarding = (InitialDataLoadingPageViewModel)Forms.CurrentPage.BindingContext;
            // Two steps move from slide 0 to slide 2; the button text is then "Close", and one
            // more step leaves onboarding for the carousel.
            onboarding.GoToNextSlide.Execute();
            onboarding.GoToNextSlide.Execute();
            TestDevice.RunUntil(() => onboarding.ButtonText == "Close");
            Assert.Equal(2, onboarding.Position);

            onboarding.GoToNextSlide.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
        }
    }
}
