/*
 * Drives the settings, help and podcast screens through their view models on a started test
 * device. Started boots the device to the carousel and returns it, so a test can start it again.
 * Menu reaches the flyout's view model, which opens each page. Shown waits until the current
 * page's binding context has the expected type and passes the optional check. Tap fires a row tap
 * on the page's single list. Reading, sign-in and download steps reuse the ReadingTests helpers.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Net;
using BRINOFEN.Base;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.Views;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using FormsVideoLibrary;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BrivoLin.Tests
{
    public class SettingsTests
    {
        static TestDevice Started()
        {
            // The device is returned so that a test can start it again and check what survives a
            // restart.
            var device = new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            return device;
        }

        /// <summary>
        /// Both casts throw if the main page is not a FlyoutPage or its flyout is bound to another
        /// view model.
        /// </summary>
        static MenuPageViewModel Menu => (MenuPageViewModel)((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Flyout.BindingContext;

        static T Shown<T>(Func<T, bool> ready = null) where T : class
        {
            // With no ready check, any binding context of type T is enough.
            TestDevice.RunUntil(() => Forms.CurrentPage?.BindingContext is T vm && (ready?.Invoke(vm) ?? true));
            return (T)Forms.CurrentPage.BindingContext;
        }

        // The user taps the row at index in the page's list.
        static void Tap(int index) => ((StackLayout)((ContentPage)Forms.CurrentPage).Content).Children.OfType<ListView>().Single().NotifyRowTapped(index);

        [Fact]
        public void TextSizeIsStoredAndReadBackAtTheNextStartAndSizesTheArticle()
        {
            var device = Started();
            ReadingTests.SignIn();
            ReadingTests.Download(ReadingTests.Spring);
            ReadingTests.OpenIssue(ReadingTests.Spring);
            // An article that has not been resized carries the font-regular class on its body.
            Assert.Contains("<body class=\"font-regular\">", ReadingTests.ArticleHtml);

            // The chosen size reloads the carousel below the settings page; its article takes the size's class.
            void ChooseAndGoBack(string size)
            {
                // The current article is captured so the wait below can tell when the carousel has
                // reloaded it.
                var article = ReadingTests.Article;
                Menu.OpenSettingsPage.Execute();
                var page = Shown<SettingsPageViewModel>();
                page.ChangeTextSize.Execute(size);
                page.ClosePage.Execute();
                // The wait ends only once the carousel shows a different article object, which
                // means the reload has happened.
                TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel && ReadingTests.Article != article);
                Assert.Contains("<body class=\"" + size + "\">", ReadingTests.ArticleHtml);
            }
            ChooseAndGoBack("font-extra-large");
            ChooseAndGoBack("font-regular");

            Menu.OpenSettingsPage.Execute();
            var settings = Shown<SettingsPageViewModel>();
            // After font-regular is chosen, the page shows the small option as selected.
            Assert.True(settings.IsSmallSelected);
            Assert.Equal("1.0.1", settings.AppVersion);

            // Changing the size updates the selection flags at once, with no wait.
            settings.ChangeTextSize.Execute("font-large");
            Assert.True(settings.IsLargeSelected && !settings.IsSmallSelected);

            // Starting the same device again restarts the app, and the large size is read back
            // from storage.
            device.Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            Menu.OpenSettingsPage.Execute();
            Assert.True(Shown<SettingsPageViewModel>().IsLargeSelected);
        }

        [Fact]
        public void CheckForUpdatesSaysUpToDateOnlineAndAsksForAConnectionOffline()
        {
            Started();
            Menu.OpenSettingsPage.Execute();
            var settings = Shown<SettingsPageViewModel>();

            // The online check finishes asynchronously, so the test waits for a message to appear.
            settings.CheckForUpdate.Execute();
            TestDevice.RunUntil(() => settings.ContentUpdateMessage != null);
            Assert.Equal("All content is up to date", settings.ContentUpdateMessage);

            ConnectivityManager.AirplaneMode = true;
            // Offline, the check sets its message at once, and the test reads it without waiting.
            settings.CheckForUpdate.Execute();
            Assert.Equal("Please connect to the internet", settings.ContentUpdateMessage);
        }

        [Fact]
        public void ResetEmptiesTheContentAndReturnsToTheLoadingPage()
        {
            Started();
            Menu.OpenSettingsPage.Execute();
            var settings = Shown<SettingsPageViewModel>();
            // Only the alert whose accept button is "Reset app" is confirmed.
            Forms.AlertResponder = alert => alert.Accept == "Reset app";
            ConnectivityManager.AirplaneMode = true; // the loading page then opens the empty root without a download

            settings.ResetApp.Execute();

            // The wait needs the loading page to be shown after the settings page, then the
            // carousel shown again.
            TestDevice.RunUntil(() => Forms.ShownPages.SkipWhile(p => p != "SettingsPage").Contains("InitialDataLoadingPage") && Forms.CurrentPage is MasterCarousel);
            // Exactly one alert is shown during the reset: the warning.
            Assert.StartsWith("Warning!: ", Forms.Alerts.Single());
            // After the reset the content tree is empty.
            Assert.Null(MXRepo.Repository.GetRootNodeId());
        }

        [Fact]
        public void HelpListsItsItemsAndReplaysTheOnboarding()
        {
            Started();
            Menu.OpenHelpPage.Execute();
            var help = Shown<HelpPageViewModel>();
            Assert.Equal("App help", help.Title);
            // The help items come from the HelpPageJson setting that the seed holds.
            Assert.Equal(new[] { "Reading an issue", "Notes" }, help.HelpItems.Select(i => i.Title));

            Xamarin.Forms.Application.Current.Resources["DisplayStartupWizard"] = true; // shipped without the slideshow
            help.OnShowOnboardingClicked.Execute();
            // Replaying the onboarding opens the loading page with the wizard showing more than
            // one slide.
            Assert.True(Shown<InitialDataLoadingPageViewModel>(vm => vm.IsWizardDisplayed).Items.Count > 1);
        }

        [Fact]
        public void ContactSupportAsksForAConnectionThenMailsTheZippedLogToBothAddresses()
        {
            Started();
            Menu.OpenHelpPage.Execute();
            var help = Shown<HelpPageViewModel>();
            ConnectivityManager.AirplaneMode = true;
            // Offline, support shows one alert and composes no mail.
            help.OnSupportClicked.Execute();
            TestDevice.RunUntil(() => Forms.Alerts.Count == 1);
            Assert.Equal("Alert: Please connect to the internet to contact support [OK]", Forms.Alerts[0]);

            ConnectivityManager.AirplaneMode = false;
            // Online, support composes a mail with the zipped log attached.
            help.OnSupportClicked.Execute();

            TestDevice.RunUntil(() => Email.LastComposed != null);
            var mail = Email.LastComposed;
            Assert.Equal(new[] { "info@members.example", "tech@appvendor.example" }, mail.To);
            Assert.Equal("BrivoLin support", mail.Subject);
            // The attachment is the zip at the LogStore path, and its single entry begins with the
            // debug log header.
            var log = FileManager.GetLocalFilePath("LogStore", "LogFile.zip").Result;
            Assert.Equal(log, mail.Attachments.Single().FullPath);
            using (var zip = ZipFile.OpenRead(log))
                Assert.StartsWith("DEBUG LOG", new StreamReader(zip.Entries.Single().Open()).ReadToEnd());
            // The online attempt adds no alert, so the only alert is still the one from the
            // offline attempt.
            Assert.Single(Forms.Alerts);
        }

        /// <summary>
        /// Opens the podcast home from the help page and waits until its playlists have loaded.
        /// </summary>
        static BaseMediaPlayerHomePageViewModel OpenPodcasts()
        {
            Started();
            Menu.OpenHelpPage.Execute();
            Shown<HelpPageViewModel>().OpenMediaPlayerHome.Execute();
            return Shown<BaseMediaPlayerHomePageViewModel>(vm => vm.MediaPlayerItems?.Count > 0);
        }

        [Fact]
        public void PodcastsListPlaylistsAndTracksAndPlayTheOnePicked()
        {
            var home = OpenPodcasts();
            Assert.Equal(new[] { "The JALBEREX Podcast", "Conference talks" }, home.MediaPlayerItems.Select(p => p.Title));
            // A playlist's subtitle counts its tracks.
            Assert.Equal("3 tracks", home.MediaPlayerItems[0].Subtitle);

            // The second playlist opens in the player, which waits for that playlist's tracks.
            Tap(1);
            var player = Shown<BaseMediaPlayerPageViewModel>(vm => vm.MediaPlayerItems.Count > 0);
            Assert.Equal("Conference talks", player.Title);
            Assert.Equal(new[] { "Opening address", "Panel: the year ahead" }, player.MediaPlayerItems.Select(t => t.Title));

            // Picking the second track sets the title to that track's title, moves the current
            // mark to it, and streams it from the server.
            Tap(1);
            Assert.Equal("Panel: the year ahead", player.Title);
            Assert.True(player.MediaPlayerItems[1].IsCurrent && !player.MediaPlayerItems[0].IsCurrent);
            Assert.StartsWith(StandInServer.Url + "/tracks/606950002/stream", ((UriVideoSource)player.VideoSource).Uri);

            // A track with no artwork plays too.
            player.MediaPlayerItems[0].ImageUrl = null;
            // With no artwork, the cover is null and the track still becomes current.
            Tap(0);
            Assert.Equal(("Opening address", null), (player.Title, player.CoverArtwork));
        }

        [Fact]
        public void PodcastPlayerOpenedOfflineRetriesItsOwnPlaylist()
        {
            OpenPodcasts();
            ConnectivityManager.AirplaneMode = true;
            // Opened offline, the player shows tracks but reports no connection.
            Tap(0);
            var player = Shown<BaseMediaPlayerPageViewModel>(vm => vm.MediaPlayerItems.Count > 0);
            Assert.False(player.HasConnection);

            ConnectivityManager.AirplaneMode = false;
            // Once the connection is back, updating the connection state reloads the first
            // playlist with its three tracks.
            player.UpdateConnectionState.Execute();

            TestDevice.RunUntil(() => player.MediaPlayerItems.Count > 0);
            Assert.True(player.HasConnection);
            Assert.Equal("The JALBEREX Podcast", player.Title);
            Assert.Equal(3, player.MediaPlayerItems.Count);
        }
    }
}
