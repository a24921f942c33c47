/*
 * Drives the app's home screen through TestDevice and checks what it shows and where its taps
 * lead. Each test starts the device and waits until the current page is the MasterCarousel holding
 * a single item. It then reaches into the page's view tree: HomeWidgets digs the widget list out
 * of the carousel control, and Tree flattens the logical element tree so Texts and Tap can find
 * labels and buttons by their text. Carousel and Root cast the current binding context and the
 * main page on every read, so they always follow the page showing at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using BRINOFEN.Base;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Models;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using CollectionView = BRINOFEN.Base.CustomRenderers.CollectionView;

namespace BrivoLin.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// Ids of the two issue folders. They are compared with CurrentFolderId after a folder
        /// opens, and used as keys when rows are deleted from Structure and Folder.
        /// </summary>
        const string Spring = "3f2b8c1e-6a4d-4e8b-9c2f-1a7d5e9b0c41", Summer = "8d4e1f7a-2b3c-4d5e-a6f7-9b0c1d2e3f45";

        /// <summary>
        /// Re-read on every access, so after a navigation it refers to the new current page. The
        /// cast throws if that page's binding context is not a MasterCarouselViewModel, so read it
        /// only after a wait has confirmed the page.
        /// </summary>
        static MasterCarouselViewModel Carousel => (MasterCarouselViewModel)Forms.CurrentPage.BindingContext;
        /// <summary>
        /// Its Master holds the menu, and IsPresented tells whether that menu pane is open.
        /// </summary>
        static MXMasterDetailPage Root => (MXMasterDetailPage)Application.Current.MainPage;

        // The widgets of the home page the carousel shows.
        static IList<View> HomeWidgets() =>
            ((StackLayout)((ScrollView)Forms.CurrentPage.FindByName<CarouselViewControl>("masterCarousel").Content).Content).Children;

        /// <summary>
        /// Pre-order walk: yields the element itself, then recursively each logical child, so a
        /// page comes first and every view follows its parent.
        /// </summary>
        static IEnumerable<Element> Tree(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Labels anywhere under the element, the element included, in tree order.
        /// </summary>
        static IEnumerable<string> Texts(Element e) => Tree(e).OfType<Label>().Select(l => l.Text);

        /// <summary>
        /// Single throws when no button or more than one button under the page has that text. An
        /// ambiguous or missing button therefore fails the test at once.
        /// </summary>
        static void Tap(Element page, string button) => ((IButtonController)Tree(page).OfType<Button>().Single(b => b.Text == button)).SendClicked();

        /// <summary>
        /// The online flag is passed straight to TestDevice.Start.
        /// </summary>
        static void StartAtHome(TestDevice device, bool online = true)
        {
            device.Start(online);
            // Items?.Count covers the moment when the carousel page exists but its Items are not
            // yet set. A count of one is the home container alone.
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel && Carousel.Items?.Count == 1);
        }

        [Fact]
        public void RootPageShowsTheWidgetsOfThePackLayout()
        {
            StartAtHome(new TestDevice());

            // The root carousel holds exactly one WidgetsContainer.
            var home = Assert.IsType<WidgetsContainer>(Carousel.Items.Single());
            Assert.Equal("w-home-container", home.Id);
            // The container's Widgets must be the very views the page lays out, in the same order.
            Assert.Equal(home.Widgets, HomeWidgets());
            // One check per widget, in order: a hero naming the Summer issue, the folder grid with
            // both issue titles, a free-to-read section with no labels, and the profile and member
            // card controls.
            Assert.Collection(HomeWidgets(),
                hero => Assert.Contains("Summer 2024", Texts(hero)),
                folders => Assert.Equal(new[] { "Summer 2024", "Spring 2024" }, Assert.IsType<CollectionView>(folders).Items.Select(i => i.Title)),
                freeToRead => Assert.Empty(Texts(freeToRead)),
                controls => Assert.Equal(new[] { "My profile", "Member card" }, Texts(controls)));
            Assert.Equal("BrivoLin", Forms.CurrentPage.Title);
        }

        [Fact]
        public void TappingAFolderTileOpensThatFolderAndBackReturnsHome()
        {
            StartAtHome(new TestDevice());
            // A current, authorized member is stored before the tile is tapped.
            MXRepo.Repository.SaveUserInfo(new AppUser { Id = "member-1", IsAuthorized = true, IsCurrentUser = true, LastAuth = "2024-01-01 00:00:00.0000000" });

            ((CollectionView)HomeWidgets()[1]).SendItemSelected(1);

            // SendItemSelected(1) picks the second tile, the Spring issue. The wait ends once the
            // title changes and Items is assigned, and Assert.Empty then checks that the list has
            // no items.
            TestDevice.RunUntil(() => Forms.CurrentPage.Title == "Spring 2024" && Carousel.Items != null);
            Assert.Equal(Spring, Carousel.CurrentFolderId);
            Assert.Empty(Carousel.Items);

            // Back from a folder returns to the root carousel. The wait checks that its first item
            // is the home container again.
            Forms.CurrentPage.SendBackButtonPressed();

            TestDevice.RunUntil(() => Carousel.Items.FirstOrDefault() is WidgetsContainer);
            Assert.Equal("BrivoLin", Forms.CurrentPage.Title);
        }

        [Fact]
        public void MenuListsTheIssuesOpensOneAndGoesBackToTheRoot()
        {
            StartAtHome(new TestDevice());
            // The Menu button opens the master pane.
            Tap(Forms.CurrentPage, "Menu");
            Assert.True(Root.IsPresented);
            var menu = (MenuPageViewModel)Root.Master.BindingContext;
            // Categories fill in asynchronously, so the count is awaited before the titles are
            // compared.
            TestDevice.RunUntil(() => menu.Categories.Count == 2);
            Assert.Equal(new[] { "Summer 2024", "Spring 2024" }, menu.Categories.Select(c => c.Key.Category.Title));

            // Setting SelectedItem on the menuItems ListView acts as a tap on the first category
            // row.
            Root.Master.FindByName<ListView>("menuItems").SelectedItem = menu.Categories[0];

            TestDevice.RunUntil(() => Forms.CurrentPage.Title == "Summer 2024");
            Assert.Equal(Summer, Carousel.CurrentFolderId);
            // Choosing a category also closes the menu pane.
            Assert.False(Root.IsPresented);

            // Home in the menu pane leads back to the root carousel.
            Tap(Root.Master, "Home");

            TestDevice.RunUntil(() => Forms.CurrentPage.Title == "BrivoLin" && Carousel.Items?.FirstOrDefault() is WidgetsContainer);
            Assert.Equal("app-id-placeholder", Carousel.CurrentFolderId);
        }

        [Fact]
        public void ContentUpdateOnResumeReloadsTheHomePage()
        {
            // One device is started twice. The first start stores the content, the SQL removes the
            // Summer issue's Structure node and Folder row, and the offline restart then shows
            // only the remaining issue.
            var device = new TestDevice();
            StartAtHome(device);
            MXRepo.Repository.ExecuteSQLCommand($"DELETE FROM Structure WHERE NodeId = '{Summer}'");
            MXRepo.Repository.ExecuteSQLCommand($"DELETE FROM Folder WHERE Id = '{Summer}'");
            StartAtHome(device, online: false);
            Assert.Equal(new[] { "Spring 2024" }, ((CollectionView)HomeWidgets()[1]).Items.Select(i => i.Title));

            // Going back online and sending the activity a pause and then a resume brings the
            // content back. The wait ends when the grid again lists both issues.
            Android.Net.ConnectivityManager.AirplaneMode = false;
            var os = new Android.App.Instrumentation();
            os.CallActivityOnPause(device.Device.Activity);
            os.CallActivityOnResume(device.Device.Activity);

            TestDevice.RunUntil(() => Carousel.Items?.Count == 1 && HomeWidgets()[1] is CollectionView grid && grid.Items.Count == 2);
            // The hero names the restored Summer issue again.
            Assert.Contains("Summer 2024", Texts(HomeWidgets()[0]));
        }
    }
}
