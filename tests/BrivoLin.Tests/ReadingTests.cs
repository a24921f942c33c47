/*
 * Covers reading issues: downloading from the menu, opening and swiping through an issue, the page
 * each kind of article link leads to, sharing, managing downloads, the home download tile, and
 * search. The helpers repeat the user's steps. Start brings the device up on the carousel, SignIn
 * stores a current member, Download runs the menu's download command on a new row and waits for
 * its downloaded state, and OpenIssue navigates the carousel to an issue. Pager, Article and
 * ArticleHtml re-read the current page each time, so they follow navigation. LogicalChildrenDeep
 * lets tests find buttons, labels and entries anywhere on screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRINOFEN.Base;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Models.Menu;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.Web;
using BRINOFEN.Base.Views;
using BRINOFEN.Base.Views.Auxiliary.User;
using BRINOFEN.Base.Views.Web;
using FormsVideoLibrary;
using Plugin.Share;
using Xamarin.Forms;
using Xunit;
using Forms = Xamarin.Forms.Platform.Android.Forms;

namespace BrivoLin.Tests
{
    public class ReadingTests
    {
        /// <summary>
        /// Internal so other test classes can open the same issues.
        /// </summary>
        internal const string Spring = "3f2b8c1e-6a4d-4e8b-9c2f-1a7d5e9b0c41", Summer = "8d4e1f7a-2b3c-4d5e-a6f7-9b0c1d2e3f45";
        /// <summary>
        /// A second article of the Spring issue, opened by the unauthorised login test.
        /// </summary>
        const string Guidance = "a7b8c9d0-1e2f-4a3b-8c4d-5e6f7a8b9c02";
        /// <summary>
        /// Both links carry query strings, so the tests check that a query survives unchanged to
        /// the page or player.
        /// </summary>
        const string EventsLink = "https://members.example/events?month=june&city=leeds", TalkLink = "https://media.members.example/talk.mp4?start=30&quality=hd";

        static T ViewModel<T>() => (T)Forms.CurrentPage.BindingContext;
        static MasterCarouselViewModel Carousel => ViewModel<MasterCarouselViewModel>();
        static MenuPageViewModel Menu => (MenuPageViewModel)((MasterDetailPage)Application.Current.MainPage).Master.BindingContext;
        /// <summary>
        /// The carousel control, found by name on the current page each time.
        /// </summary>
        static CarouselViewControl Pager => Forms.CurrentPage.FindByName<CarouselViewControl>("masterCarousel");
        /// <summary>
        /// The web view sits in the ScrollView that is the pager's content. The cast throws until
        /// that ScrollView is there, which OpenIssue waits for.
        /// </summary>
        internal static MXWebView Article => (MXWebView)((ScrollView)Pager.Content).Content;
        /// <summary>
        /// The cast throws if the article is not showing an HTML source.
        /// </summary>
        internal static string ArticleHtml => ((HtmlWebViewSource)Article.Source).Html;

        static void Start()
        {
            new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
        }

        // The member as a login stores them (the login page's job): current, and authorized or not.
        internal static void SignIn(bool authorized = true) => MXRepo.Repository.SaveUserInfo(new AppUser
        {
            Id = "6b1f0c2a-3d4e-4f5a-8b6c-7d8e9f0a1b21", LoginType = "Member", IsCurrentUser = true, IsAuthorized = authorized,
            LastAuth = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff")
        });

        // The issue row of the menu, downloaded with its download button.
        internal static void Download(string issueId)
        {
            // A new row object goes to the command instead of one from the menu. The wait reads
            // only the properties the download sets on it.
            var row = new ExpandableMenuItem { Id = issueId, Title = "Spring 2024", IsMasterFolder = true };
            Menu.DownloadClicked.Execute(row);
            // Done means downloaded, showing the downloaded state, and no progress bar.
            TestDevice.RunUntil(() => row.IsDownloaded && row.ShowDownloadedState && !row.ShowProgressBar);
        }

        // Opened as the menu opens a publication: /MXMasterDetailPage/BaseNavigationPage/MasterCarousel?nodeId=…
        internal static void OpenIssue(string issueId)
        {
            Carousel.NavigateCommand.Execute("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?nodeId=" + issueId);
            // Three items are the issue's pages. Pager.Content turns into a ScrollView once an
            // article shows.
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel && Carousel.Items?.Count == 3 && Pager.Content is ScrollView);
        }

        /// <summary>
        /// Every view on the current page, not counting the page itself.
        /// </summary>
        static IEnumerable<Element> OnScreen => Forms.CurrentPage.LogicalChildrenDeep();
        /// <summary>
        /// The first button with that text; First throws if there is none.
        /// </summary>
        static void Click(string text) => OnScreen.OfType<Button>().First(b => b.Text == text).SendClicked();
        /// <summary>
        /// Fires the view's first gesture recognizer, which must be a TapGestureRecognizer.
        /// </summary>
        static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);

        /// <summary>
        /// A left swipe on the pager moves to the next article.
        /// </summary>
        static void Swipe() => ((SwipeGestureRecognizer)Pager.GestureRecognizers[0]).SendSwiped(Pager, SwipeDirection.Left);

        [Fact]
        public void SwipingThroughAnIssueReadsEachArticle()
        {
            Start();
            SignIn();
            Download(Spring);
            // A last page of a kind this app has no page for (from a newer pack) does not stop the issue opening.
            MXRepo.Repository.ExecuteSQLCommand($"INSERT INTO Structure (Id, ParentId, NodeId, TableName, SortOrder) VALUES ('quiz-1', '{Spring}', 'quiz-1', 'Quiz', 99)");
            // The extra quiz-1 node does not count toward the three items OpenIssue waits for.
            OpenIssue(Spring);

            Assert.Contains("<h1>Welcome to BrivoLin</h1>", ArticleHtml);
            TestDevice.RunUntil(() => Carousel.Title == "Spring 2024" && Carousel.ContainsArticle);
            Swipe();
            TestDevice.RunUntil(() => ArticleHtml.Contains("<h1>Guidance update: safe practice</h1>"));
            // After one swipe the carousel is at position 1, the second article.
            Assert.Equal(1, Carousel.Position);

            // Scrolling the article down hides the carousel's bar, scrolling back up shows it.
            var scroll = (ScrollView)Pager.Content;
            // Scrolling down to 300 hides the bar, and scrolling back up to 100 shows it again.
            scroll.SetScrolledPosition(0, 300);
            Assert.False(Carousel.HasNavigationBar);
            scroll.SetScrolledPosition(0, 100);
            Assert.True(Carousel.HasNavigationBar);
            // The issue reads through without a login page ever being shown.
            Assert.DoesNotContain("LoginPage", Forms.ShownPages);
        }

        [Fact]
        public void EachLinkKindGoesToItsPageOrCall()
        {
            Start();
            SignIn();
            Download(Spring);
            OpenIssue(Spring);
            // Captured once, since the same web view receives every link after each return.
            var article = Article;
            // Closes the page that a link opened, then waits for the carousel before the next link
            // is sent.
            void Back(Action close) { close(); TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel); }

            article.SendLinkClicked(EventsLink);
            TestDevice.RunUntil(() => Forms.CurrentPage is ExternalWebContentPage);
            // The in-app web page loads the exact link, query included.
            Assert.Equal(EventsLink, ((UrlWebViewSource)Forms.CurrentPage.FindByName<WebView>("webView").Source).Url);
            Back(() => ViewModel<ExternalWebContentPageViewModel>().ClosePage.Execute());

            // In the publisher's app a publisher link carries the member's token after its own query, and no
            // analytics event carries the token; other links open as given.
            var root = Application.Current.Resources["RootParentId"];
            // The old resource is kept in root and restored after this part, together with the
            // token.
            Application.Current.Resources["RootParentId"] = "DED61579-D9E8-470D-862E-0EF88E9283E4";
            // The token's plus sign must show up URL-encoded as %2B in the opened link.
            Application.Current.Properties["UserAccessToken"] = "tok+1";
            var console = new StringWriter();
            var screen = Console.Out;
            // Console output is captured, so the logged analytics events can be searched.
            Console.SetOut(console);
            // The first link gets &login= after its own query. The second opens exactly as given.
            foreach (var (link, shown) in new[] { ("https://www.jalberex.com/doi?id=7", "https://www.jalberex.com/doi?id=7&login=tok%2B1"),
                ("https://members.example/events", "https://members.example/events") })
            {
                article.SendLinkClicked(link);
                TestDevice.RunUntil(() => Forms.CurrentPage is ExternalWebContentPage);
                Assert.Equal(shown, ViewModel<ExternalWebContentPageViewModel>().SourceUrl);
                Back(() => ViewModel<ExternalWebContentPageViewModel>().ClosePage.Execute());
            }
            Console.SetOut(screen);
            // The analytics event names the link without the token.
            Assert.Contains("item_id=https://www.jalberex.com/doi?id=7", console.ToString());
            Assert.DoesNotContain("login=", console.ToString());
            (Application.Current.Resources["RootParentId"], Application.Current.Properties["UserAccessToken"]) = (root, null);

            article.SendLinkClicked("file:///Images/videoLink=" + TalkLink);
            TestDevice.RunUntil(() => Forms.CurrentPage is VideoPlayerPage);
            Assert.Equal(TalkLink, ((UriVideoSource)ViewModel<VideoPlayerPageViewModel>().VideoSource).Uri);
            Back(() => ViewModel<VideoPlayerPageViewModel>().ClosePage.Execute());

            article.SendLinkClicked("file:///Images/imageGalleryHref=img-welcome");
            // The gallery title counts images: the article has one.
            TestDevice.RunUntil(() => Forms.CurrentPage is GalleryPage && ViewModel<GalleryPageViewModel>().Title == "1 of 1");
            Back(() => ViewModel<GalleryPageViewModel>().GoBack.Execute());

            article.SendLinkClicked("file:///Images/localReference_r1");
            TestDevice.RunUntil(() => Forms.CurrentPage is ViewReferencePopupPage);
            // The popup shows the text of reference r1.
            Assert.Equal("Members' survey, 2023.", ViewModel<ViewReferencePopupPageViewModel>().ReferenceHtml);
            Back(() => ViewModel<ViewReferencePopupPageViewModel>().ClosePage.Execute());

            // A pdf leaves the app for the system browser once the user agrees; mail goes to the mail app.
            Forms.AlertResponder = alert => true;
            article.SendLinkClicked("https://members.example/guidance.pdf");
            TestDevice.RunUntil(() => Forms.OpenedUris.Contains("https://members.example/guidance.pdf"));
            // The last alert is the pdf prompt, answered yes, after which the link goes to the
            // system browser.
            Assert.Equal("External Content: You are trying to open a pdf in an external browser [OK/Cancel]", Forms.Alerts.Last());
            article.SendLinkClicked("mailto:editor@members.example");
            // A mailto link is handed out of the app.
            TestDevice.RunUntil(() => Forms.OpenedUris.Contains("mailto:editor@members.example"));
        }

        [Fact]
        public void APaidArticleOpensLoginForAUserWhoIsNotAuthorised()
        {
            Start();
            // Signed in so the download can run.
            SignIn();
            Download(Spring);
            // The same member is stored again, this time not authorized.
            SignIn(authorized: false);
            Carousel.NavigateCommand.Execute("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId=" + Guidance);

            // Opening the paid article with that member shows the login page.
            TestDevice.RunUntil(() => Forms.CurrentPage is LoginPage);
        }

        [Fact]
        public void ShareHandsTheArticlesTitleAndLinkToTheShareSheet()
        {
            Start();
            SignIn();
            Download(Spring);
            MXRepo.Repository.ExecuteSQLCommand("UPDATE User SET IsCurrentUser = 0"); // logged out; the issue stays
            OpenIssue(Spring);

            // Share passes the article's title and web URL to the share plugin's LastShared.
            Click("Share");

            TestDevice.RunUntil(() => CrossShare.Current.LastShared?.Title == "Welcome to BrivoLin");
            Assert.Equal("https://members.example/articles/welcome-to-brivolin", CrossShare.Current.LastShared.Url);
            // The free article is read without a login.
            Assert.DoesNotContain("LoginPage", Forms.ShownPages);
        }

        [Fact]
        public void AnIssueDownloadedFromTheMenuIsStoredAndDeletedFromManageDownloads()
        {
            Start();
            SignIn();
            var progress = new List<double>();
            // Records each DownloadProgress value the menu raises during the download.
            Menu.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(MenuPageViewModel.DownloadProgress)) progress.Add(((MenuPageViewModel)s).DownloadProgress); };

            Download(Spring);

            // Progress climbs in steps to 1, then drops back to 0 once the download is done.
            Assert.Equal(new[] { 0.35, 0.7, 1, 0 }, progress);
            Assert.True(MXRepo.Repository.GetFolderIsDownloaded(Spring));
            Assert.Equal(3, MXRepo.Repository.GetMenuChildItems(Spring).Count);
            var image = MXRepo.Repository.GetImageById("img-welcome");
            // The image's file is on disk at the location ImageHandler builds from its stored
            // path.
            Assert.True(File.Exists(ImageHandler.GetImageLocation(image.Location)));

            // Navigates by page name.
            Carousel.NavigateCommand.Execute("ManageLocalDownloads");
            TestDevice.RunUntil(() => Forms.CurrentPage is ManageLocalDownloads && ViewModel<ManageLocalDownloadsViewModel>().Title == "Manage Downloads");
            var downloads = ViewModel<ManageLocalDownloadsViewModel>();
            Assert.Equal("Spring 2024", downloads.DownloadedItems.Single().Name);
            // Deletes the only download.
            Click("Delete");

            // Deleting clears the folder's downloaded flag, its child items, the image row and the
            // image file.
            TestDevice.RunUntil(() => downloads.DownloadedItems.Count == 0);
            Assert.False(MXRepo.Repository.GetFolderIsDownloaded(Spring));
            Assert.Empty(MXRepo.Repository.GetMenuChildItems(Spring));
            Assert.Null(MXRepo.Repository.GetImageById("img-welcome"));
            Assert.False(File.Exists(ImageHandler.GetImageLocation(image.Location)));
        }

        [Fact]
        public void TheHomeWidgetDownloadsTheLatestIssueOnlyForASignedInMember()
        {
            Start();
            // The download tile is found by its overlay image's file name.
            var overlay = OnScreen.OfType<Image>().First(i => (i.Source as FileImageSource)?.File == "download_overlay.png");

            // Offline, the tile says so and answers the next tap once the device is back online.
            Android.Net.ConnectivityManager.AirplaneMode = true;
            // Offline, the tap only brings up the No Connection alert.
            Tap(overlay);
            TestDevice.RunUntil(() => Forms.Alerts.Contains("No Connection: Please connect to the internet in order to download this issue [OK]"));
            Android.Net.ConnectivityManager.AirplaneMode = false;
            // Online but not signed in, the tap opens the login page and nothing downloads.
            Tap(overlay);
            TestDevice.RunUntil(() => Forms.CurrentPage is LoginPage);
            Assert.False(MXRepo.Repository.GetFolderIsDownloaded(Summer));

            // Signed in, the same tile downloads the Summer issue with its two items.
            SignIn();
            Tap(overlay);
            TestDevice.RunUntil(() => MXRepo.Repository.GetFolderIsDownloaded(Summer));
            Assert.Equal(2, MXRepo.Repository.GetMenuChildItems(Summer).Count);
        }

        [Fact]
        public void SearchFindsADownloadedArticleByATitleWordAndOpensIt()
        {
            Start();
            SignIn();
            // Search finds only downloaded articles, so the issue is downloaded first.
            Download(Spring);
            Menu.OpenSearchPage.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is SearchPage);
            var search = ViewModel<SearchPageViewModel>();

            // The lower-case word still matches the capitalised title.
            OnScreen.OfType<Entry>().Single().Text = "guidance";
            Click("Search");

            TestDevice.RunUntil(() => search.SearchResultSummary == "Results for \"guidance\"");
            // Tapping the result's title opens its display page.
            Tap(OnScreen.OfType<Label>().Single(l => l.Text == "Guidance update: safe practice"));
            TestDevice.RunUntil(() => Forms.CurrentPage is SearchResultDisplayPage);
            var found = OnScreen.OfType<MXWebView>().Single();
            Assert.Contains("<h1>Guidance update: safe practice</h1>", ((HtmlWebViewSource)found.Source).Html);
            // Links in the result page open the same pages as in the carousel, and closing them
            // returns to the result.
            found.SendLinkClicked(EventsLink);
            TestDevice.RunUntil(() => Forms.CurrentPage is ExternalWebContentPage);
            Assert.Equal(EventsLink, ViewModel<ExternalWebContentPageViewModel>().SourceUrl);
            ViewModel<ExternalWebContentPageViewModel>().ClosePage.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is SearchResultDisplayPage);
            found.SendLinkClicked("file:///Images/videoLink=" + TalkLink);
            TestDevice.RunUntil(() => Forms.CurrentPage is VideoPlayerPage);
            Assert.Equal(TalkLink, ((UriVideoSource)ViewModel<VideoPlayerPageViewModel>().VideoSource).Uri);
            ViewModel<VideoPlayerPageViewModel>().ClosePage.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is SearchResultDisplayPage);
            // Go to article opens the issue at that article's position, 1.
            Click("Go to article");
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel && Carousel.Position == 1 && Carousel.Title == "Spring 2024");
        }

        [Fact]
        public void ASearchThatMatchesNothingStoredSaysNoResultsFound()
        {
            Start();
            SignIn();
            Menu.OpenSearchPage.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is SearchPage);
            var search = ViewModel<SearchPageViewModel>();

            // The article is on the server, but no issue has been downloaded.
            OnScreen.OfType<Entry>().Single().Text = "welcome";
            Click("Search");

            TestDevice.RunUntil(() => search.SearchResultSummary == "No results found");
            // Besides the summary, the result list is empty.
            Assert.Empty(search.SearchResults);
        }
    }

    static class ElementExtensions
    {
        /// <summary>
        /// Every descendant in pre-order, the element itself left out.
        /// </summary>
        public static IEnumerable<Element> LogicalChildrenDeep(this Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(c.LogicalChildrenDeep()));
    }
}
