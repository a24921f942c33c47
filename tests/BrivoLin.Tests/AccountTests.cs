/*
 * Drives the app's account flows end to end on a TestDevice: login and its failure messages, the
 * refresh or revoking of a stored user at start-up, logout, in-app purchase restore, the profile
 * and member card pages, sign-in from a society's web page, and the notes profile. Each test
 * starts the app at the MasterCarousel home page and acts through view model commands.
 * TestDevice.RunUntil then waits for the page or stored user that each step should produce. The
 * current user is always read back from MXRepo.Repository, so the assertions check what was
 * persisted. AuthReply posts the same credentials straight to the auth endpoint, so the expected
 * ids and tokens come from the server's own reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.Net;
using BRINOFEN.Base;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.Auxiliary.Cpd.ProfilePages;
using BRINOFEN.Base.ViewModels.Auxiliary.LoginPages;
using BRINOFEN.Base.ViewModels.Auxiliary.User;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.Views;
using BRINOFEN.Base.Views.Auxiliary.Cpd.ProfilePages;
using BRINOFEN.Base.Views.Auxiliary.User;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Prism.Unity;
using Xamarin.Forms;
using Xunit;
using Forms = Xamarin.Forms.Platform.Android.Forms;

namespace BrivoLin.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Credentials of the account the server accepts as an active member; Login uses them by
        /// default.
        /// </summary>
        const string Member = "member@members.example", MemberPass = "member-pass";

        /// <summary>
        /// Read again on every access, so it is null after logout or when no current user is
        /// stored. It also reflects rows changed directly by the tests' SQL commands.
        /// </summary>
        static AppUser User => MXRepo.Repository.GetCurrentUser();
        /// <summary>
        /// Casts the running application, so it can only be used after a TestDevice has started the
        /// app.
        /// </summary>
        static IContainerProvider Container => ((PrismApplication)Application.Current).Container;

        /// <summary>
        /// The device is returned so a test can call Start on it again, starting the app anew over
        /// the data already stored.
        /// </summary>
        static TestDevice StartAtHome()
        {
            var device = new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            return device;
        }

        /// <summary>
        /// Navigates through the current page's view model, then waits until the new page's binding
        /// context has type T. The cast throws if the current context is not a BaseViewModel.
        /// </summary>
        static T Open<T>(string page) where T : class
        {
            ((BaseViewModel)Forms.CurrentPage.BindingContext).NavigateCommand.Execute(page);
            TestDevice.RunUntil(() => Forms.CurrentPage.BindingContext is T);
            return (T)Forms.CurrentPage.BindingContext;
        }

        /// <summary>
        /// Reuses the login page when it is already current, as it is after an info page closes;
        /// otherwise it opens it. It does not wait for the outcome, so each caller chooses what to
        /// wait for.
        /// </summary>
        static SILoginPageViewModel TryLogin(string one, string two)
        {
            var login = Forms.CurrentPage.BindingContext as SILoginPageViewModel ?? Open<SILoginPageViewModel>("LoginPage");
            // Confirms that the reused or opened context really belongs to a LoginPage.
            Assert.IsType<LoginPage>(Forms.CurrentPage);
            login.CredentialOne = one;
            login.CredentialTwo = two;
            login.Login.Execute();
            return login;
        }

        /// <summary>
        /// Only returns once the home page is back and the stored user is authorized. A failed
        /// login leaves RunUntil waiting.
        /// </summary>
        static void Login(string one = Member, string two = MemberPass)
        {
            TryLogin(one, two);
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel && User?.IsAuthorized == true);
        }

        /// <summary>
        /// Title and message are compared as one tuple, so a failure shows both. Waiting for the
        /// info page to leave makes the next step start from the page beneath it.
        /// </summary>
        static void AssertInfoPageAndClose(string title, string message)
        {
            TestDevice.RunUntil(() => Forms.CurrentPage is GenericInfoPage);
            var info = (GenericInfoPageViewModel)Forms.CurrentPage.BindingContext;
            Assert.Equal((title, message), (info.Title, info.Message));
            info.ClosePage.Execute();
            TestDevice.RunUntil(() => !(Forms.CurrentPage is GenericInfoPage));
        }

        /// <summary>
        /// Pre-order walk over logical children, element first; used to find labels and buttons by
        /// their text.
        /// </summary>
        static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        // A tap on a label of the home page's controls widget.
        static void TapControl(string text)
        {
            // Single throws unless exactly one label has the text and that label has exactly one
            // gesture recognizer.
            var tap = (TapGestureRecognizer)Tree(Forms.CurrentPage).OfType<Label>().Single(l => l.Text == text).GestureRecognizers.Single();
            tap.Command.Execute(tap.CommandParameter);
        }

        /// <summary>
        /// Collects label texts in the same pre-order as Tree; the member card test relies on this
        /// order when it joins them.
        /// </summary>
        static IEnumerable<string> Texts(Element element) =>
            (element is Label label ? new[] { label.Text } : new string[0]).Concat(((IElementController)element).LogicalChildren.SelectMany(Texts));

        // The auth server's reply for these credentials, as a society's sign-in page holds it.
        static JObject AuthReply(string one, string two)
        {
            // Blocks on Result so the helper stays synchronous inside a test.
            using var client = new HttpClient();
            var body = new StringContent(new JObject { ["UserName"] = one, ["Password"] = two }.ToString(), Encoding.UTF8, "application/json");
            return JObject.Parse(client.PostAsync(StandInServer.Url + "/api/Services/Authentication/UserData", body).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void GoodLoginStoresAnAuthorisedCurrentUserWithTokenLinksAndCardAndClosesThePage()
        {
            StartAtHome();

            Login();

            // Login returns before the permission list is stored, so the test waits for it to hold
            // the entry with membership number 100234.
            TestDevice.RunUntil(() => User.PermissionList?.Contains("\"Urn\":\"100234\"") == true);
            var reply = AuthReply(Member, MemberPass);
            // The stored id and token must equal the server's reply. The login type must be
            // "Member" and the user must be flagged as current.
            Assert.Equal(((string)reply["UserId"], (string)reply["UserToken"], "Member", true), (User.Id, User.UserToken, User.LoginType, User.IsCurrentUser));
            // A successful login also stores a per-service link, here under the key "brivolin".
            Assert.Equal(StandInServer.Url + "/sso/brivolin?member=1", MXRepo.Repository.GetSettingsForKey("brivolin").Value);
        }

        [Fact]
        public void EachLoginFailureIsShownAsTheCodeWordsItAndStoresNoUser()
        {
            StartAtHome();

            // Each failure returns to the login page, so TryLogin reuses it. The cases run in
            // order: empty password, wrong password, lapsed account, offline, then an unreachable
            // auth URL.
            TryLogin(Member, "");
            AssertInfoPageAndClose("Empty Fields", "Please fill in both fields in order to login.");
            TryLogin(Member, "wrong-pass");
            AssertInfoPageAndClose("Invalid Credentials", "We could not verify the credentials you have input. Please, try again.");
            TryLogin("lapsed@members.example", "lapsed-pass");
            AssertInfoPageAndClose("Invalid subscription", "We can't find an active subscription for these login details. Please contact: ");
            ConnectivityManager.AirplaneMode = true;
            TryLogin(Member, MemberPass);
            AssertInfoPageAndClose("Offline", "You appear to be offline, please connect to the internet to login");
            // Airplane mode must be cleared here, or the next case would also be reported as
            // offline.
            ConnectivityManager.AirplaneMode = false;
            // Changing this resource changes the endpoint the login posts to. The result is the
            // help page, not one of the messages above.
            Application.Current.Resources["AUTH_URL"] = "http://127.0.0.1:9/api/Services/Authentication/UserData";
            TryLogin(Member, MemberPass);
            TestDevice.RunUntil(() => Forms.CurrentPage is GenericInfoPage);
            var info = (GenericInfoPageViewModel)Forms.CurrentPage.BindingContext;
            Assert.Equal("Problems logging in?", info.Title);
            // Running the primary action with its parameter opens a mail link, which
            // Forms.OpenedUris records.
            info.OpenAction.Execute(info.PrimaryActionParameter);

            Assert.Equal("mailto:info@members.example", Forms.OpenedUris.Single());
            // None of the failures left a current user stored.
            Assert.Null(User);
        }

        [Fact]
        public void StartRefreshesTheLinksOfAValidUserAndRevokesOneTheServerCallsInvalid()
        {
            var device = StartAtHome();
            Login();
            // With the pdp link deleted, the next start has to fetch the links again for the test
            // to pass.
            MXRepo.Repository.ExecuteSQLCommand("DELETE FROM Settings WHERE [Key] = 'pdp'");

            device.Start();
            TestDevice.RunUntil(() => MXRepo.Repository.GetSettingsForKey("pdp")?.Value == StandInServer.Url + "/sso/pdp?member=1");
            Assert.True(User.IsAuthorized);

            // With the stored token replaced, the server calls the user invalid on the next start.
            // The user stays stored, since User is not null, but is no longer authorized.
            MXRepo.Repository.ExecuteSQLCommand("UPDATE User SET UserToken = 'stale'");
            device.Start();
            TestDevice.RunUntil(() => !User.IsAuthorized);
        }

        [Fact]
        public void LogoutFromSettingsLeavesNoAuthorisedCurrentUser()
        {
            StartAtHome();
            Login();

            // The settings view model is resolved from the container; its Logout command runs
            // without the settings page open.
            Container.Resolve<SettingsPageViewModel>().Logout.Execute();

            Assert.Null(User);
            // Logout clears the current user, but the user's row stays, marked unauthorized; it is
            // looked up by the id the server returns.
            Assert.False(MXRepo.Repository.GetUserForUserId((string)AuthReply(Member, MemberPass)["UserId"]).IsAuthorized);
        }

        [Fact]
        public void TheUnpaidStoreRefusesThePurchaseAndRestoresNothing()
        {
            StartAtHome();
            var page = Open<LoginWithInAppPurchasePageViewModel>("LoginWithInAppPurchasePage");

            page.PurchaseSubscription.Execute();
            // Without the purchase settings, buying shows the connection message with an empty
            // title. Both restore commands then leave no user stored.
            AssertInfoPageAndClose("", "We could not reach the server to check your account. Please check your connection or try again later.");
            page.RestoreSubscription.Execute();
            Container.Resolve<SettingsPageViewModel>().RestoreSubscription.Execute();

            Assert.Null(User);
        }

        [Fact]
        public void AStoreSubscriptionRestoresAnInAppUserWhomTheNextStartRevokesOnceItLapses()
        {
            var device = StartAtHome();
            // Purchases are switched on and the product named before the page opens and the
            // restore runs.
            Application.Current.Resources["SupportInAppPurchases"] = true;
            Application.Current.Resources["AndroidInAppPurchaseProductId"] = "brivolin.subscription";
            var page = Open<LoginWithInAppPurchasePageViewModel>("LoginWithInAppPurchasePage");

            // The granted purchase lasts only inside this using block, so the subscription has
            // lapsed by the next start.
            using (CrossInAppBilling.GrantPurchaseForTests("brivolin.subscription", ItemType.Subscription))
            {
                page.RestoreSubscription.Execute();
                TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel && User?.IsAuthorized == true);
            }
            // An in-app user is stored under a fixed id with the login type "InAppPurchse".
            Assert.Equal(("inapp-purchase-user-id", "InAppPurchse"), (User.Id, User.LoginType));

            device.Start();
            // With the grant disposed, the next start revokes the user, who stays stored but
            // unauthorized.
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel && !User.IsAuthorized);
        }

        [Fact]
        public void ProfileAndMemberCardOpenFromTheControlsAndShowTheStoredUser()
        {
            StartAtHome();
            Login();
            ((App)Application.Current).UserDataManager.SyncUserData();
            // After the sync, the test waits for a name and a permission list that starts as a
            // JSON object.
            TestDevice.RunUntil(() => User.Name != null && User.PermissionList?.StartsWith("{") == true);
            TapControl("My profile");
            TestDevice.RunUntil(() => Forms.CurrentPage is ProfilePage);
            // Superset lets the page show more labels than the three checked.
            Assert.Superset(new HashSet<string> { "Alex Member", "member@members.example", "Membership number: 100234" }, Texts(Forms.CurrentPage).ToHashSet());
            ((ProfilePageViewModel)Forms.CurrentPage.BindingContext).ClosePage.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);

            // The card control names a permission; as shipped, permission names are not checked.
            Application.Current.Resources["NodeId_6"] = "membershipcard";
            Application.Current.Resources["NodeId_6_PermissionName"] = "JNI";
            TapControl("Member card");
            TestDevice.RunUntil(() => Forms.CurrentPage is MemberCardPage);
            // Checks every label on the card page, in Texts' order.
            Assert.Equal("Alex Member|MBL|Full member|Card number: 100234|Expires: 2030-12-31", string.Join("|", Texts(Forms.CurrentPage)));
            ((MemberCardPageViewModel)Forms.CurrentPage.BindingContext).ClosePage.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);

            // With this flag set, the permission name is checked, and the tap shows an alert
            // instead of the card page.
            Application.Current.Resources["SupportPermissionListBasedAuthorization"] = true;
            TapControl("Member card");
            TestDevice.RunUntil(() => Forms.Alerts.Contains("Not authorized: You don't have permission to see this content [OK]"));
        }

        [Fact]
        public void ASocietyPagesAuthResponseLogsTheMemberInOrIsRefused()
        {
            StartAtHome();
            Open<RAeSLoginPageViewModel>("RAeSLoginPage");
            // Finds the page's single web view among the children of its grid content.
            var web = ((Grid)((ContentPage)Forms.CurrentPage).Content).Children.OfType<MXWebView>().Single();
            // Wraps a reply in a hidden authresponse div and feeds it to the web view as clicked
            // link content.
            void SignIn(JObject reply) => web.SendLinkClicked($"<html><body><div id=\"authresponse\" style=\"display:none;\">\n{reply}\n</div></body></html>");

            var forged = AuthReply(Member, MemberPass);
            // A changed token no longer matches the server, so this sign-in is refused as an
            // invalid subscription.
            forged["UserToken"] = "forged";
            SignIn(forged);
            AssertInfoPageAndClose("Invalid subscription", "We can't find an active subscription for these login details. Please contact: ");
            Assert.Null(User);

            // The unchanged reply logs the member in.
            SignIn(AuthReply(Member, MemberPass));
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel && User?.IsAuthorized == true);
            Assert.Equal("Member", User.LoginType);

            // A reply cut off before its closing div is posted to the error log.
            Open<CBBCLoginPageViewModel>("CBBCLoginPage");
            ((Grid)((ContentPage)Forms.CurrentPage).Content).Children.OfType<MXWebView>().Single()
                .SendLinkClicked("<html><body><div id=\"authresponse\" style=\"display:none;\">\n{\"UserId\":");
            using var client = new HttpClient();
            // Polls the server's log page until an entry from CBBCLoginPage's source handler
            // appears.
            TestDevice.RunUntil(() => client.GetStringAsync(StandInServer.Url + "/appservice/log.aspx").Result.Contains("CBBCLoginPage.SourceReceivedEventHandler"));
        }

        [Fact]
        public void TheJalberexProfileListsTheUsersNotes()
        {
            StartAtHome();
            Login();
            const string article = "c1a5e0d2-4b6f-4a8e-9d1c-2e3f4a5b6c71";
            // Both notes are saved for the current user against the same article, one of them
            // marked deleted.
            MXRepo.Repository.SaveUserContent(new UserContent { Id = "-1", ArticleId = article, UserId = User.Id, ContentType = "NotesBookmarks", Name = "My note" });
            MXRepo.Repository.SaveUserContent(new UserContent { Id = "-2", ArticleId = article, UserId = User.Id, ContentType = "NotesBookmarks", Name = "Gone", Deleted = true });

            ((IButtonController)Tree(((MasterDetailPage)Application.Current.MainPage).Master).OfType<Button>().Single(b => b.Text == "My notes")).SendClicked();

            TestDevice.RunUntil(() => Forms.CurrentPage is JalberexProfilePage);
            // Single asserts that only the note not marked deleted is listed.
            var note = ((JalberexProfilePageViewModel)Forms.CurrentPage.BindingContext).UserItems.Single();
            Assert.Equal(("My note", article), (note.Name, note.ArticleId));
            // Selecting the note opens the form page for its article.
            Forms.CurrentPage.FindByName<ListView>("userItemsList").SelectedItem = note;
            TestDevice.RunUntil(() => Forms.CurrentPage is GenericFormPage && ((GenericFormPageViewModel)Forms.CurrentPage.BindingContext).ArticleId == article);
        }
    }
}
