/*
 * Checks on a running TestDevice what the app's Android renderers and services do. It covers the
 * web view's link overriding, the collection grid's cell sizes and taps, underline-free entries
 * and editors, menu progress bars and push notifications. Show, or navigation through the app's
 * own pages, puts Forms views on screen. Native then reads each renderer's Control property by
 * reflection to reach the Android view behind it. The assertions look at native view properties,
 * so they test what the renderers set rather than the Forms properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BRINOFEN.Base;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.Auxiliary.Cpd;
using BRINOFEN.Base.Views;
using BRINOFEN.Base.Views.Auxiliary.Cpd;
using BRINOFEN.Base.Views.Auxiliary.User;
using BrivoLin.Droid;
using BrivoLin.Droid.CustomRenderers;
using Firebase.Messaging;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Button = Xamarin.Forms.Button;
using CollectionView = BRINOFEN.Base.CustomRenderers.CollectionView;

namespace BrivoLin.Tests
{
    public class AndroidTests
    {
        // The native view of the view's renderer.
        static T Native<T>(View view) where T : Android.Views.View
        {
            var renderer = Platform.GetRenderer(view);
            // Reflection reaches any renderer type with a Control property; a missing renderer or
            // property throws.
            return (T)renderer.GetType().GetProperty("Control").GetValue(renderer);
        }

        // Starts the app to its home page, then shows a page of the views over it.
        static void Show(params View[] views)
        {
            new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            var layout = new StackLayout();
            foreach (var view in views) layout.Children.Add(view);
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage { Content = layout });
            TestDevice.RunUntil(() => views.All(v => Platform.GetRenderer(v) != null));
        }

        [Fact]
        public void WebViewWithOverrideUrlsHandsSpecialLinksToItsPageAndLoadsOthers()
        {
            var overriding = new MXWebView { OverrideUrls = true, Source = "file:///android_asset/terms.html" };
            var plain = new MXWebView { Source = "file:///android_asset/help.html" };
            string clicked = null;
            overriding.LinkClicked += e => clicked = e.Link;
            Show(overriding, plain);
            var web = Native<Android.Webkit.WebView>(overriding);
            Assert.Equal("file:///android_asset/terms.html", web.Url);
            // The renderer turns on both JavaScript and DOM storage.
            Assert.True(web.Settings.JavaScriptEnabled && web.Settings.DomStorageEnabled);

            // On the overriding view, an https link is handed to LinkClicked and the page stays; a
            // file link is loaded.
            web.ClickLink("https://forms.zohopublic.com/members/feedback");
            Assert.Equal("https://forms.zohopublic.com/members/feedback", clicked);
            Assert.Equal("file:///android_asset/terms.html", web.Url);
            web.ClickLink("file:///android_asset/privacy.html");
            Assert.Equal("file:///android_asset/privacy.html", web.Url);

            // A view without OverrideUrls loads every link itself.
            Native<Android.Webkit.WebView>(plain).ClickLink("https://members.example/");
            Assert.Equal("https://members.example/", Native<Android.Webkit.WebView>(plain).Url);
        }

        [Fact]
        public void CollectionGridSizesCellsFromTheScreenAndATapReachesTheWidget()
        {
            new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            // A member logged in, so the tapped issue may open.
            MXRepo.Repository.InsertUserInfo(new AppUser { Id = "member", IsAuthorized = true, IsCurrentUser = true, LastAuth = "2024-06-02 00:00:00.0000000" });
            ContentNavigationMessage opened = null;
            ((PrismApplication)Xamarin.Forms.Application.Current).Container.Resolve<IEventAggregator>().GetEvent<ContentMenuNavigationEvent>().Subscribe(m => opened = m);
            var grid = Forms.CurrentPage.Descendants().OfType<CollectionView>().Single();
            var cells = Native<RecyclerView>(grid);
            ImageView Image(int cell) => cells.GetChildAt(cell).FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.collectionImage);

            // 1080 px, 2 columns: (1080 - 60) / 2 * 0.9 = 459 wide, 344 high at aspect 0.75.
            Assert.Equal(344, Image(0).LayoutParameters.Height);
            Assert.Equal("Summer 2024", cells.GetChildAt(0).FindViewById<TextView>(Resource.Id.collectionName).Text);
            grid.ColumnsCount = 3;
            // With 3 columns, (1080 - 60) / 3 * 0.9 = 306 wide; 306 * 0.75 = 229.5, which gives
            // 230.
            Assert.Equal(230, Image(1).LayoutParameters.Height);

            // A tap on the second cell has to reach the widget, which publishes that issue's node.
            cells.GetChildAt(1).PerformClick();
            TestDevice.RunUntil(() => opened != null);
            Assert.Equal(("3f2b8c1e-6a4d-4e8b-9c2f-1a7d5e9b0c41", "Spring 2024"), (opened.NodeId, opened.NodeTitle));
        }

        /// <summary>
        /// The cast assumes the app's main page is a FlyoutPage.
        /// </summary>
        static MenuPageViewModel Menu => (MenuPageViewModel)((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Flyout.BindingContext;
        static IEnumerable<Element> OnScreen => Forms.CurrentPage.LogicalChildrenDeep();

        // An entry without its underline: a transparent background and the renderer's padding.
        static FormsEditText NoUnderline(EntryNoUnderline entry)
        {
            var field = Native<FormsEditText>(entry);
            Assert.Equal(Android.Graphics.Color.Transparent, ((GradientDrawable)field.Background).Color);
            // The renderer sets left padding 7 and top padding 20.
            Assert.Equal((7, 20), (field.PaddingLeft, field.PaddingTop));
            return field;
        }

        [Fact]
        public void TheAppsPagesGiveTheirEntriesEditorsAndProgressBarsTheirRenderers()
        {
            new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            // Settings -> Login: the login fields, and the app's button renderer.
            Menu.OpenSettingsPage.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage.BindingContext is SettingsPageViewModel);
            ((SettingsPageViewModel)Forms.CurrentPage.BindingContext).Login.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is LoginPage);
            var login = OnScreen.OfType<EntryNoUnderline>().ToArray();
            // The first login field keeps the default typeface, while the second uses the
            // OpenSans-Light asset.
            Assert.Null(NoUnderline(login[0]).Typeface);
            Assert.Equal("Fonts/OpenSans-Light.ttf", NoUnderline(login[1]).Typeface.Asset);
            // The app's button renderer turns off all caps.
            Assert.False(Native<Android.Widget.Button>(OnScreen.OfType<Button>().First(b => b.Text == "Log in")).IsAllCaps);

            // Logged in, the welcome article's issue downloaded: its rows in the menu, then the CPD form's editors.
            var carousel = LearningTests.OpenWelcomeArticle();
            TestDevice.RunUntil(() => Menu.Categories.Count == 2);
            // The article opens its issue's group in the menu (a tap now would close it again).
            TestDevice.RunUntil(() => Menu.Categories[1].Key.Selected && Menu.Categories[1].Count == 3);
            var rows = ((ITemplatedItemsView<Cell>)((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Flyout.FindByName<Xamarin.Forms.ListView>("menuItems")).TemplatedItems;
            // Collects the round-corner progress bars in the menu's rows: one per item of the
            // opened group. Each must have a colour filter on its drawable.
            var bars = rows.SelectMany(row => ((ViewCell)row).View.Descendants()).OfType<RoundCornersProgressBar>().ToArray();
            Assert.Equal(3, bars.Length);
            Assert.All(bars, bar => Assert.NotNull(Native<Android.Widget.ProgressBar>(bar).ProgressDrawable.ColorFilterColor));

            carousel.OpenLearningOptions.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is CpdOptionsPage);
            LearningTests.OpenForm(() => ((CpdOptionsPageViewModel)Forms.CurrentPage.BindingContext).OpenPeerDiscussion.Execute(), "Peer discussion");
            // Taps a question, waits for its editor page, runs the check, then closes with the
            // Close button and waits for the form again.
            void Edit(string questionId, Action check)
            {
                LearningTests.Tap(questionId);
                TestDevice.RunUntil(() => !(Forms.CurrentPage is GenericFormPage));
                check();
                OnScreen.OfType<Button>().First(b => b.Text == "Close").SendClicked();
                TestDevice.RunUntil(() => Forms.CurrentPage is GenericFormPage);
            }
            // Questions 9 and 8 open the long and short text editor pages. Each page has one
            // EditorNoUnderline whose native view is a CustomEditText.
            foreach (var (questionId, page) in new[] { ("9", typeof(TextEditorPage)), ("8", typeof(TextEditorPageShort)) })
                Edit(questionId, () =>
                {
                    Assert.IsType(page, Forms.CurrentPage);
                    Assert.IsType<CustomEditText>(Native<FormsEditText>(OnScreen.OfType<EditorNoUnderline>().Single()));
                });
            // Question 27 shows two entries; Select runs NoUnderline's checks on each of them.
            Edit("27", () => Assert.Equal(2, OnScreen.OfType<EntryNoUnderline>().Select(NoUnderline).Count()));

            // A disabled editor stays disabled once attached to the window.
            var disabled = new EditorNoUnderline { IsEnabled = false };
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage { Content = disabled });
            TestDevice.RunUntil(() => Platform.GetRenderer(disabled) != null);
            // The native field stays disabled after it is attached.
            Assert.False(Native<FormsEditText>(disabled).Enabled);
        }

        [Fact]
        public void PushMessageShowsANotificationThatOpensTheAppWithItsData()
        {
            new TestDevice().Start();

            // A message with both a notification and a nodeId in its data.
            FirebaseMessagingService.Deliver(new RemoteMessage("members-news", new RemoteMessage.Notification("New issue", "Summer 2024 is out"),
                new Dictionary<string, string> { ["nodeId"] = "8d4e1f7a-2b3c-4d5e-a6f7-9b0c1d2e3f45" }));

            var shown = NotificationManager.FromContext(Android.App.Application.Context).ActiveNotifications[0];
            // Checks the title, the text, the small icon and that the notification cancels itself
            // when tapped.
            Assert.Equal(("New issue", "Summer 2024 is out", Resource.Drawable.firebase_icon, true), (shown.Title, shown.Text, shown.SmallIcon, shown.AutoCancel));
            // A tap opens MainActivity, and the nodeId travels as an intent extra.
            Assert.Equal(typeof(MainActivity), shown.ContentIntent.Intent.Component);
            Assert.Equal("8d4e1f7a-2b3c-4d5e-a6f7-9b0c1d2e3f45", shown.ContentIntent.Intent.GetStringExtra("nodeId"));

            // A second message before the first is tapped, then a data-only one: each tap opens the app with its own data.
            string Tapped() => NotificationManager.FromContext(Android.App.Application.Context).ActiveNotifications[0].ContentIntent.Intent.GetStringExtra("nodeId");
            // After a second message, Tapped reads the newest notification's nodeId. Each
            // notification therefore keeps its own extras.
            FirebaseMessagingService.Deliver(new RemoteMessage("members-news", new RemoteMessage.Notification("New issue", "Spring 2024 is out"),
                new Dictionary<string, string> { ["nodeId"] = "3f2b8c1e-6a4d-4e8b-9c2f-1a7d5e9b0c41" }));
            Assert.Equal("3f2b8c1e-6a4d-4e8b-9c2f-1a7d5e9b0c41", Tapped());
            // A data-only message, with no notification part, still shows a notification that
            // carries its nodeId.
            FirebaseMessagingService.Deliver(new RemoteMessage("members-news", null, new Dictionary<string, string> { ["nodeId"] = "8d4e1f7a-2b3c-4d5e-a6f7-9b0c1d2e3f45" }));
            Assert.Equal("8d4e1f7a-2b3c-4d5e-a6f7-9b0c1d2e3f45", Tapped());
        }
    }
}
