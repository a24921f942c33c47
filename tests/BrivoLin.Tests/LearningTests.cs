/*
 * Exercises the learning features opened from an article: notes, CPD forms with their editor pages
 * and checks, the multiple-choice test, and syncing user content with the server.
 * OpenWelcomeArticle is the shared setup. It starts a device, logs in through the login view model
 * resolved from the app's container, downloads the issue holding the welcome article and opens the
 * carousel on that article. OpenForm and Tap then drive a GenericFormPage as the user would.
 * Answer reads a saved record's answers back from the repository, and Server posts straight to the
 * CpdService API to read or plant records as another device would.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using BRINOFEN.Base;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.ViewModels;
using BRINOFEN.Base.ViewModels.Auxiliary.Cpd;
using BRINOFEN.Base.ViewModels.Auxiliary.LoginPages;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.Views;
using BRINOFEN.Base.Views.Auxiliary.Cpd;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Xamarin.Forms;
using Xunit;
using Forms = Xamarin.Forms.Platform.Android.Forms;

namespace BrivoLin.Tests
{
    public class LearningTests
    {
        /// <summary>
        /// Welcome is the article every test opens. Spring is the issue downloaded so that the
        /// article is there to open.
        /// </summary>
        const string Welcome = "c1a5e0d2-4b6f-4a8e-9d1c-2e3f4a5b6c71", Spring = "3f2b8c1e-6a4d-4e8b-9c2f-1a7d5e9b0c41";
        static global::BrivoLin.App App => (global::BrivoLin.App)Xamarin.Forms.Application.Current;
        /// <summary>
        /// The repository the app writes to, so tests read back exactly what the app saved.
        /// </summary>
        static Repository Repo => MXRepo.Repository;
        /// <summary>
        /// Cast from the current page on every call, so it holds only after a wait has shown the
        /// matching page.
        /// </summary>
        static T Vm<T>() => (T)Forms.CurrentPage.BindingContext;

        // The app started and logged in as the login page does, the welcome article's issue downloaded, the carousel on it.
        internal static MasterCarouselViewModel OpenWelcomeArticle(string user = "member")
        {
            new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            // The login view model is taken from the container and filled in directly. The
            // credentials are built from the user name, so another name logs in another account.
            var login = App.Container.Resolve<SILoginPageViewModel>();
            login.CredentialOne = user + "@members.example";
            login.CredentialTwo = user + "-pass";
            // The issue download starts right after the login command. The wait needs both a
            // stored current user and the download's IsCompleted.
            login.Login.Execute();
            var download = App.ContentManager.GetContent(Spring);
            TestDevice.RunUntil(() => Repo.GetCurrentUser() != null && download.IsCompleted);
            // The goToarticleId query asks the carousel to open on that article.
            Vm<BaseViewModel>().NavigateCommand.Execute("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId=" + Welcome);
            // Waits until the carousel's item at its Position is the welcome article.
            // ElementAtOrDefault and ?. keep the check from throwing while items are still
            // loading.
            TestDevice.RunUntil(() => Forms.CurrentPage.BindingContext is MasterCarouselViewModel c && c.Items?.ElementAtOrDefault(c.Position)?.Id == Welcome);
            return Vm<MasterCarouselViewModel>();
        }

        /// <summary>
        /// Runs the opening action, then waits for a form page whose view model has the expected
        /// title. This way a leftover form with another title is never taken for the new one.
        /// </summary>
        internal static GenericFormPageViewModel OpenForm(Action open, string title)
        {
            open();
            TestDevice.RunUntil(() => Forms.CurrentPage is GenericFormPage && Vm<GenericFormPageViewModel>().Title == title);
            return Vm<GenericFormPageViewModel>();
        }

        // Taps the first button (or sets the date) on a question's row of the form, as the user does.
        internal static void Tap(string questionId, DateTime? date = null)
        {
            // Follows the form page's layout: the GenericFormList is the second child of the
            // page's StackLayout.
            var list = (GenericFormList)((StackLayout)((ContentPage)Forms.CurrentPage).Content).Children[1];
            // The row's index is the question's index in Items, since the list's templated items
            // follow that order.
            var index = Vm<GenericFormPageViewModel>().Items.FindIndex(q => q.Id == questionId);
            var row = (StackLayout)((ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[index]).View;
            // With a date, the row's only DatePicker is set. Without one, the first button's
            // command runs with its own parameter, as a click would.
            if (date != null)
                row.Children.OfType<DatePicker>().Single().Date = date.Value;
            else
            {
                var button = row.Children.OfType<Button>().First();
                button.Command.Execute(button.CommandParameter);
            }
        }

        /// <summary>
        /// Waits for the given page type to be the current page.
        /// </summary>
        static void Shown<T>() => TestDevice.RunUntil(() => Forms.CurrentPage is T);

        /// <summary>
        /// A record's Content is a JSON array of question answers. Single throws when the question
        /// id is missing or repeated.
        /// </summary>
        static string Answer(UserContent record, string questionId) =>
            JsonConvert.DeserializeObject<LearningQuestionAnswer[]>(record.Content).Single(a => a.Id == questionId).Answer;

        /// <summary>
        /// Posts the body as UTF-8 JSON to CpdService/&lt;call&gt; under StandInServer.Url,
        /// synchronously through HttpClient.Send.
        /// </summary>
        static JObject Server(string call, object body)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, StandInServer.Url + "/api/services/CpdService/" + call)
            { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            var text = new System.IO.StreamReader(client.Send(request).Content.ReadAsStream()).ReadToEnd();
            // A reply that does not start with an opening brace gives null instead of a parse
            // error.
            return text.StartsWith("{") ? JObject.Parse(text) : null;
        }

        [Fact]
        public void ArticleNoteIsWrittenSavedReadBackEditedAndDeleted()
        {
            var carousel = OpenWelcomeArticle();
            var form = OpenForm(() => carousel.OpenNote.Execute(), "Notes");
            // The note form opens with its first answer already filled with the article's title.
            Assert.Equal("Welcome to BrivoLin", form.Items[0].QuestionAnswer);

            // Question 2 is the note text; its row button opens the long text editor.
            Tap("2");
            Shown<TextEditorPage>();
            Vm<TextEditorPageViewModel>().PlainText = "Read it offline.";
            Vm<TextEditorPageViewModel>().SaveText.Execute(null);
            // The wait also covers the edited text being copied back into the form's second item.
            TestDevice.RunUntil(() => Forms.CurrentPage is GenericFormPage && form.Items[1].QuestionAnswer == "Read it offline.");
            form.SaveItems.Execute();
            Shown<MasterCarousel>();
            // SaveItems stores one NotesBookmarks record named after the article and returns to
            // the carousel.
            var saved = Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.NotesBookmarks);
            Assert.Equal(("Welcome to BrivoLin", "Read it offline."), (saved.Name, Answer(saved, "2")));

            form = OpenForm(() => carousel.OpenNote.Execute(), "Notes");
            // Reopened, the form loads the stored answer, and CanBeDeleted turns true once a saved
            // record backs it.
            TestDevice.RunUntil(() => form.Items[1].QuestionAnswer == "Read it offline." && form.CanBeDeleted);
            Tap("2");
            Shown<TextEditorPage>();
            // The editor opens with the stored text.
            Assert.Equal("Read it offline.", Vm<TextEditorPageViewModel>().PlainText);
            Vm<TextEditorPageViewModel>().PlainText = "Read it on the train.";
            Vm<TextEditorPageViewModel>().SaveText.Execute(null);
            Shown<GenericFormPage>();
            form.SaveItems.Execute();
            Shown<MasterCarousel>();
            // Editing updates the record in place. Single proves there is one record for the
            // article and user, and its Id equals the first save's.
            var edited = Repo.GetUserContentForArticleId(Welcome, Repo.GetCurrentUserId()).Single();
            Assert.Equal((saved.Id, "Read it on the train."), (edited.Id, Answer(edited, "2")));

            form = OpenForm(() => carousel.OpenNote.Execute(), "Notes");
            TestDevice.RunUntil(() => form.CanBeDeleted);
            // From here on, every alert is answered yes.
            Forms.AlertResponder = a => true;
            form.DeleteContent.Execute();
            Shown<MasterCarousel>();
            // Alerts are recorded as "title: message [buttons]".
            Assert.Contains("Delete: Are you sure you want to permanently delete this? [Delete/Cancel]", Forms.Alerts);
            // Deleting hides the record from the article lookup but keeps the row with Deleted
            // set, so a lookup by its Id still finds it.
            Assert.Empty(Repo.GetUserContentForArticleId(Welcome, Repo.GetCurrentUserId()));
            Assert.True(Repo.GetUserContentForId(saved.Id).Deleted);
        }

        [Fact]
        public void CpdOptionsOpenTheChosenFormAnsweredThroughItsEditorPages()
        {
            var carousel = OpenWelcomeArticle();
            carousel.OpenLearningOptions.Execute();
            // ArticleHasMcq turning true shows the options page has loaded the article's state.
            TestDevice.RunUntil(() => Forms.CurrentPage is CpdOptionsPage && Vm<CpdOptionsPageViewModel>().ArticleHasMcq);
            var form = OpenForm(() => Vm<CpdOptionsPageViewModel>().OpenPeerDiscussion.Execute(), "Peer discussion");
            // The form is pushed rather than shown modally, so the modal stack stays empty.
            Assert.Empty(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack);

            // Question 8 opens the short text editor, 20 a select list, and 27 the email editor.
            Tap("8");
            Shown<TextEditorPageShort>();
            Vm<TextEditorPageShortViewModel>().PlainText = "Jo Peer";
            Vm<TextEditorPageShortViewModel>().SaveText.Execute(null);
            Shown<GenericFormPage>();
            Tap("20");
            Shown<SelectListPage>();
            var options = ((StackLayout)((ContentPage)Forms.CurrentPage).Content).Children.OfType<ListView>().Single();
            ((IListViewController)options).NotifyRowTapped(1, null);
            Shown<GenericFormPage>();
            Tap("27");
            Shown<EmailEditorPage>();
            // Both fields get the same address, so the match check passes.
            Vm<EmailEditorPageViewModel>().EditorText = Vm<EmailEditorPageViewModel>().ConfirmEditorText = "jo.peer@example.org";
            Vm<EmailEditorPageViewModel>().SaveText.Execute(null);
            // Waits until every question other than 9 and 14 has an answer; the test never fills
            // those two.
            TestDevice.RunUntil(() => Forms.CurrentPage is GenericFormPage && form.Items.All(q => q.Id == "9" || q.Id == "14" || q.QuestionAnswer != null));
            // Items 1 to 3 are the three questions just answered, in form order.
            Assert.Equal(new[] { "Jo Peer", "By phone", "jo.peer@example.org" }, form.Items.Skip(1).Take(3).Select(q => q.QuestionAnswer));

            form.SaveItems.Execute();
            Shown<MasterCarousel>();
            var saved = Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.PeerDiscussion);
            // Question 14, the date, was never set. It is saved as today's UTC date in yyyy-MM-dd
            // form.
            Assert.Equal(new[] { "Jo Peer", "By phone", "jo.peer@example.org", DateTime.UtcNow.ToString("yyyy-MM-dd") },
                new[] { "8", "20", "27", "14" }.Select(id => Answer(saved, id)));
        }

        [Fact]
        public void FormChecksShowTheirMessages()
        {
            var carousel = OpenWelcomeArticle();
            carousel.OpenLearningOptions.Execute();
            Shown<CpdOptionsPage>();
            var form = OpenForm(() => Vm<CpdOptionsPageViewModel>().OpenPeerDiscussion.Execute(), "Peer discussion");

            Tap("27");
            Shown<EmailEditorPage>();
            var email = Vm<EmailEditorPageViewModel>();
            // Each case fills both fields, clears the last message and saves. Four cases fail:
            // empty fields, an address with no dot after the @, a confirmation that differs, and
            // an address with no @.
            foreach (var (typed, confirmed, message) in new[] { ("", "", "Please add a valid email address."),
                ("jo.peer@example", "jo.peer@example", "Please add a valid email address."),
                ("jo.peer@example.org", "jo.peer@example.com", "The email doesn't match."),
                ("jonathan.peerstone.members.example", "jonathan.peerstone.members.example", "Please add a valid email address.") })
            {
                (email.EditorText, email.ConfirmEditorText, email.ValidationMessage) = (typed, confirmed, null);
                // The check must answer within two seconds.
                var checkTime = System.Diagnostics.Stopwatch.StartNew();
                email.SaveText.Execute(null);
                Assert.Equal((true, message, true), (email.ShowValidationMessage, email.ValidationMessage, checkTime.Elapsed < TimeSpan.FromSeconds(2)));
            }
            // ClosePage leaves the email editor and returns to the form.
            email.ClosePage.Execute();
            Shown<GenericFormPage>();

            Tap("8");
            Shown<TextEditorPageShort>();
            // 251 characters is one over the short editor's limit of 250. The alert reports the
            // count, and the editor stays open.
            Vm<TextEditorPageShortViewModel>().PlainText = new string('x', 251);
            Vm<TextEditorPageShortViewModel>().SaveText.Execute(null);
            TestDevice.RunUntil(() => Forms.Alerts.Contains("Max Length Exceeded: You have added 251 characters. The limit is 250 [OK]"));
            Assert.IsType<TextEditorPageShort>(Forms.CurrentPage);
            Vm<TextEditorPageShortViewModel>().ClosePage.Execute();
            Shown<GenericFormPage>();

            // The active CPD year comes back as text. June 1 of the year before lies outside it.
            var lastYear = new DateTime(int.Parse(Repo.GetCurrentUserActiveCPDYear()) - 1, 6, 1);
            Tap("14", lastYear);
            // The first save shows the date warning without a yes answer. Nothing is stored, and
            // the form stays on screen.
            form.SaveItems.Execute();
            const string warning = "CPD date warning: Selected date is different from current CPD year [Continue/Cancel]";
            TestDevice.RunUntil(() => Forms.Alerts.Contains(warning));
            Assert.IsType<GenericFormPage>(Forms.CurrentPage);
            Assert.Null(Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.PeerDiscussion));
            // With yes answered, the second save stores the out-of-year date.
            Forms.AlertResponder = a => true;
            form.SaveItems.Execute();
            Shown<MasterCarousel>();
            Assert.Equal(lastYear.ToString("yyyy-MM-dd"), Answer(Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.PeerDiscussion), "14"));

            // Going to the article saves the entry, its date warning answered, before the form is left.
            carousel.OpenLearningOptions.Execute();
            Shown<CpdOptionsPage>();
            // The reopened form holds the saved record.
            form = OpenForm(() => Vm<CpdOptionsPageViewModel>().OpenPeerDiscussion.Execute(), "Peer discussion");
            TestDevice.RunUntil(() => form.CanBeDeleted);
            // The date moves one day. GoToArticle saves it, with the warning still answered yes,
            // before the carousel returns.
            Tap("14", lastYear.AddDays(1));
            form.GoToArticle.Execute();
            Shown<MasterCarousel>();
            Assert.Equal(lastYear.AddDays(1).ToString("yyyy-MM-dd"), Answer(Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.PeerDiscussion), "14"));
        }

        /// <summary>
        /// Opens the test for the welcome article and gives each answer in turn, true or false,
        /// moving on after each. After the last answer, OpenNextQuestion leads to the result page.
        /// </summary>
        static McqResultPageViewModel TakeTest(params bool[] answers)
        {
            OpenWelcomeArticle().OpenLearningOptions.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage is CpdOptionsPage && Vm<CpdOptionsPageViewModel>().ArticleHasMcq);
            Vm<CpdOptionsPageViewModel>().OpenMcq.Execute();
            // Waits until all three questions have loaded.
            TestDevice.RunUntil(() => Forms.CurrentPage is McqPage && Vm<McqPageViewModel>().QuestionCount == 3);
            var test = Vm<McqPageViewModel>();
            Assert.Empty(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack);
            // The first OpenNextQuestion shows question 1 of 3.
            test.OpenNextQuestion.Execute();
            Assert.Equal("Question 1/3", test.QuestionFormat);
            foreach (var answer in answers)
            {
                (answer ? test.OnTrueClick : test.OnFalseClick).Execute();
                test.OpenNextQuestion.Execute();
            }
            Shown<McqResultPage>();
            return Vm<McqResultPageViewModel>();
        }

        [Fact]
        public void McqTestAnsweredRightPassesStoresTheResultAndIsNotOfferedAgain()
        {
            // true, false, true scores 100 and passes; TestResultDouble is the same score as a
            // fraction, 1.
            var result = TakeTest(true, false, true);
            Assert.Equal(("Welcome to BrivoLin", 100, true, 1m), (result.Title, result.TestResult, result.TestPassed, result.TestResultDouble));
            // The stored MCQ record holds only the score and the pass flag as JSON.
            Assert.Equal("{\"TestScore\":100,\"TestIsPassed\":true}", Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.MCQ).Content);

            result.ClosePage.Execute();
            TestDevice.RunUntil(() => Forms.CurrentPage.BindingContext is MasterCarouselViewModel c && c.Items?.ElementAtOrDefault(c.Position)?.Id == Welcome);
            Vm<MasterCarouselViewModel>().OpenLearningOptions.Execute();
            Shown<CpdOptionsPage>();
            // Once passed, the test is no longer offered for the article.
            Assert.False(Vm<CpdOptionsPageViewModel>().ArticleHasMcq);
        }

        [Fact]
        public void McqTestWithTooFewRightAnswersFails()
        {
            // One right answer of three gives 33, which fails.
            var result = TakeTest(true, true, false);
            Assert.Equal((33, false), (result.TestResult, result.TestPassed));
        }

        [Fact]
        public void SyncUploadsNewRecordsAndDownloadsNewerOnesFromAnotherDevice()
        {
            // A different user name logs in a separate account, so no earlier records are
            // involved.
            var carousel = OpenWelcomeArticle("subscriber");
            // The empty note is saved straight from the opened form.
            OpenForm(() => carousel.OpenNote.Execute(), "Notes").SaveItems.Execute();
            Shown<MasterCarousel>();
            var note = Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.NotesBookmarks);
            // A note saved on the device has an Id starting with a minus sign.
            Assert.StartsWith("-", note.Id);
            var user = new { UserId = Repo.GetCurrentUserId() };

            App.UserDataManager.SyncUserData();
            // After the sync, the server's GetUserData lists a record with the note's CpdGuid,
            // which ties the device copy to the server copy.
            TestDevice.RunUntil(() => Server("GetUserData", user)["UserContentData"].Any(r => (string)r["CpdGuid"] == note.CpdGuid));

            // A fresh CpdGuid and an UpdateDate a minute ahead make the planted record newer than
            // anything on the device.
            var tablet = Guid.NewGuid().ToString();
            Server("SaveUserData", new
            {
                user.UserId,
                UserContent = new[] { new { Id = 0, ArticleId = Welcome, user.UserId, CpdGuid = tablet, ContentType = "PeerDiscussion",
                    Name = "From the tablet", UpdateDate = DateTime.UtcNow.AddMinutes(1), Content = new[] { new { Id = "1", Question = "Title", Answer = "From the tablet: Error in a dose" } } } }
            });
            // A record saved without a content type (from the web) is synced too.
            Server("SaveUserData", new { user.UserId, UserContent = new[] { new { Id = 0, ArticleId = Welcome, user.UserId, Name = "From the web", UpdateDate = DateTime.UtcNow.AddMinutes(1) } } });
            // The second sync brings the planted record in as the article's PeerDiscussion record.
            App.UserDataManager.SyncUserData();
            TestDevice.RunUntil(() => Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.PeerDiscussion)?.CpdGuid == tablet);
            // The uploaded note is matched by CpdGuid. The sync gives it the server's positive id
            // instead of adding a second row.
            var notes = Repo.GetUserContentForUserId(user.UserId).Where(r => r.CpdGuid == note.CpdGuid).ToList();
            Assert.True(notes.Count == 1 && int.Parse(notes[0].Id) > 0, "the note keeps one row, under the server's id");

            // The article opens with its note and other content marked; the typeless record is kept and hinders nothing.
            Assert.Contains(Repo.GetUserContentForArticleId(Welcome, user.UserId), r => r.ContentType == null);
            // The wait requires a new carousel, not the old one, on the article with both
            // ArticleHasNote and ArticleHasContent set.
            carousel.NavigateCommand.Execute("/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId=" + Welcome);
            TestDevice.RunUntil(() => Forms.CurrentPage.BindingContext is MasterCarouselViewModel c && c != carousel && c.Items?.ElementAtOrDefault(c.Position)?.Id == Welcome && c.ArticleHasNote && c.ArticleHasContent);
        }
    }
}
