/*
 * Exercises the app's local database by booting a test device to the carousel and then reading
 * back what the repository holds after the app's own writes. Start boots a fresh device and waits
 * for the carousel, and can also download the Spring issue pack. Run pumps the device until a task
 * finishes and then returns its result, so async repository calls complete without a real UI loop.
 * LogIn and Record build rows the way the login and form pages do. Record reads the current user
 * id, so a test must call LogIn before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRINOFEN.Base;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.Enums;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Services.UserData;
using BRINOFEN.Base.Views;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using SQLite;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BrivoLin.Tests
{
    /// <summary>
    /// The local database through MXRepo.Repository, read back after the writes the app makes: the initial pack at
    /// start, an issue pack downloaded as the menu does, logins and the form pages' records.
    /// </summary>
    public class RepositoryTests
    {
        /// <summary>
        /// Root is the id the repository reports as the root node, Spring and Summer are folder
        /// ids, and Welcome and Corner are article ids. Stamp is fixed width and ordered from year
        /// down to fraction, so stamps in this format compare as text in time order.
        /// </summary>
        const string Root = "app-id-placeholder", Spring = "3f2b8c1e-6a4d-4e8b-9c2f-1a7d5e9b0c41",
            Summer = "8d4e1f7a-2b3c-4d5e-a6f7-9b0c1d2e3f45", Welcome = "c1a5e0d2-4b6f-4a8e-9d1c-2e3f4a5b6c71",
            Corner = "e3d2c1b0-9a8f-4e7d-8c6b-5a4f3e2d1c03", Stamp = "yyyy-MM-dd HH:mm:ss.fffffff";

        /// <summary>
        /// This is re-read from MXRepo.Repository on every access rather than cached.
        /// </summary>
        static Repository Repo => MXRepo.Repository;
        /// <summary>
        /// The cast throws if the running application is not an App.
        /// </summary>
        static App App => (App)Xamarin.Forms.Application.Current;

        static void Start(bool downloadSpring = false)
        {
            // Every test starts its own device, so no test sees rows written by another.
            new TestDevice().Start();
            TestDevice.RunUntil(() => Forms.CurrentPage is MasterCarousel);
            // Asserting the download makes tests that need articles fail here rather than in later
            // lookups.
            if (downloadSpring)
                Assert.True(Run(App.ContentManager.GetContent(Spring)));
        }

        /// <summary>
        /// Blocking on Result would stall the device's own loop, so the device runs until the task
        /// completes first. A faulted task still throws from Result, wrapped in an
        /// AggregateException.
        /// </summary>
        static T Run<T>(Task<T> task)
        {
            TestDevice.RunUntil(() => task.IsCompleted);
            return task.Result;
        }

        // As the login page stores a member it has not seen on this device.
        static void LogIn(string id) => Repo.InsertUserInfo(new AppUser
        {
            Id = id, IsAuthorized = true, IsCurrentUser = true, LastAuth = DateTime.UtcNow.ToString(Stamp), UserEmail = "",
            ValmemexMembershipId = "", LoginType = "member", PermissionList = "JDW_JNI", CPDYear = "2023", ActiveCPDYear = "2024"
        });

        // As the form page builds a record before its user-data manager saves it.
        static UserContent Record(string articleId, FormType type, string name) => new UserContent
        {
            CpdGuid = Guid.NewGuid().ToString(), UserId = Repo.GetCurrentUserId(), ArticleId = articleId, ContentType = type.ToString(),
            Content = JsonConvert.SerializeObject(new[] { new LearningQuestionAnswer { Id = "1", Answer = name } }), Name = name,
            UpdateDate = DateTime.UtcNow.ToString(Stamp)
        };

        /// <summary>
        /// A fresh seed is already at the last migration, at version 12. Forcing the stored version
        /// back to 1 makes every script run again.
        /// </summary>
        [Fact]
        public void SeedIsAtTheLastMigrationAndSettingsReadBack()
        {
            Start();
            // False means no script ran, because the seed needs none.
            Assert.False(new MigrationManager(Repo).ExecuteMigrationScripts());
            Assert.Equal(12, Repo.GetCurrentDBVersion());
            Assert.False((bool)App.Properties["IsDataMigrationInProgress"]);
            Assert.Null(Repo.GetQuestionForId("28"));
            // The stored version is rewritten directly, so the next migration pass treats the
            // database as old.
            Repo.ExecuteSQLCommand("UPDATE Settings SET Value = 1 WHERE Key = 'DataBaseVersion'"); // a device on version 1
            // True means scripts ran, and the version lands back at 12 with the in-progress flag
            // cleared.
            Assert.True(new MigrationManager(Repo).ExecuteMigrationScripts());
            Assert.Equal(12, Repo.GetCurrentDBVersion());
            Assert.False((bool)App.Properties["IsDataMigrationInProgress"]);
            Assert.Equal(StandInServer.Url, Repo.GetSettingsForKey("CDNUrl").Value);
            Assert.Contains("Reading an issue", Repo.GetSettingsForKey("HelpPageJson").Value);

            Assert.False(Repo.HasForcedUserContentDownloadOnInitialStart());
            Repo.SetHasForcedUserContentDownloadOnInitialStart(true);
            Repo.SetTextSizePreset("font-large");
            // Both calls use the same key, and the read below returns "b", so LogError overwrites
            // one setting per key rather than appending.
            Repo.LogError("userContentTimeStampBeforeUpdate", "a");
            Repo.LogError("userContentTimeStampBeforeUpdate", "b");
            Repo.LogLocalError("Boom", "at Page", Root);
            Assert.True(Repo.HasForcedUserContentDownloadOnInitialStart());
            Assert.Equal("font-large", Repo.GetSettingsForKey("TextSizePreset").Value);
            Assert.Equal("b", Repo.GetSettingsForKey("userContentTimeStampBeforeUpdate").Value);
            // The local log assigns each entry an id and keeps the app id passed in.
            Assert.Contains(Run(Repo.GetLocalErrorLogAsync()), e => e.ExceptionMessage == "Boom" && e.AppId == Root && e.Id != null);

            // Reset removes the content tree, so there is no root node, but it keeps the schema
            // version and the CDN setting.
            Repo.ResetAppDatabase();
            Assert.Null(Repo.GetRootNodeId());
            Assert.Equal(12, Repo.GetCurrentDBVersion());
            Assert.Equal(StandInServer.Url, Repo.GetSettingsForKey("CDNUrl").Value);
        }

        /// <summary>
        /// Before any login every current-user lookup, sync or async, returns null rather than
        /// throwing.
        /// </summary>
        [Fact]
        public void LoginMakesTheCurrentUserAndLogoutLeavesNone()
        {
            Start();
            Assert.Null(Repo.GetCurrentUser());
            Assert.Null(Run(Repo.GetCurrentUserAsync()));
            Assert.Null(Repo.GetCurrentUserId());
            Assert.Null(Repo.GetCurrentUserActiveCPDYear());

            LogIn("u-first");
            // The permission update is async, and the device must run until it completes before
            // the user row is read back.
            var update = Repo.UpdateUserPermissionListAsync("u-first", "{\"Urn\":\"100234\"}");
            TestDevice.RunUntil(() => update.IsCompleted);
            Repo.SetCurrentUserActiveCPDYear(2031);
            Repo.SetLastSubmittedCPDYear(2030);
            var user = Run(Repo.GetIsAuthorizedCurrentUserAsync());
            // Both year setters land on the user row. SetCurrentUserActiveCPDYear(2031) reads back
            // as the active year, and SetLastSubmittedCPDYear(2030) reads back through
            // GetCurrentUserCPDYear.
            Assert.Equal(("u-first", "{\"Urn\":\"100234\"}", "2031", "2030"),
                (user.Id, user.PermissionList, Repo.GetCurrentUserActiveCPDYear(), Repo.GetCurrentUserCPDYear()));

            // Clearing both flags and saving leaves no current user, so the id lookup returns
            // null.
            user.IsAuthorized = user.IsCurrentUser = false; // the settings page's logout
            Repo.SaveUserInfo(user);
            Assert.Null(Repo.GetCurrentUserId());
            LogIn("u-second");
            // The user who was current before the new login becomes the previous user.
            Assert.Equal(("u-second", "u-first"), (Repo.GetCurrentUserId(), Repo.GetPreviousUserId()));

            // Re-authorising the existing row keeps its stored CPD year of 2030. The previous user
            // then becomes u-second.
            var again = Repo.GetUserForUserId("u-first"); // a known user logs in again: updated in place
            again.IsAuthorized = again.IsCurrentUser = true;
            again.LastAuth = DateTime.UtcNow.ToString(Stamp);
            Repo.UpdateUserInfo(again);
            Assert.Equal(("u-first", "2030", "u-second"), (Repo.GetCurrentUserId(), Repo.GetCurrentUserCPDYear(), Repo.GetPreviousUserId()));
        }

        /// <summary>
        /// Checks the tree that the initial pack builds and the changes an issue download makes to
        /// it, including a failed attempt that marks nothing.
        /// </summary>
        [Fact]
        public void InitialPackBuildsTheTreeAndAnIssueDownloadFillsItsFolder()
        {
            Start();
            var rootParentId = (string)App.Resources["RootParentId"];
            Assert.Equal(Root, Repo.GetRootNodeId());
            Assert.Equal(new[] { Root }, Run(Repo.GetMultipleRootNodeIdsAsync()));
            // The root's children come back in this order, Spring before Summer.
            Assert.Equal(new[] { "Spring 2024", "Summer 2024" }, Run(Repo.GetChildStructureNodesAsync(MXConstants.ROOT_NODE)).Select(s => s.NodeName));
            Assert.Equal(ContentPublishingType.IssueBased, Run(Repo.GetFolderPublishingType(Spring)));
            // Summer is the newest folder under the root's parent, and its date comes back in the
            // Stamp format.
            Assert.Equal("2024-06-01 00:00:00.0000000", Repo.GetDateForLatestFolderByParent(rootParentId));
            Assert.Equal("Summer 2024", Repo.GetLatestFolderByParent(rootParentId).Name);
            // Spring is Summer's previous folder, and Spring's subtitle is read through the same
            // lookup.
            Assert.Equal(("Spring 2024", "Welcome issue"), (Repo.GetPreviousFolder(Summer).Name, Repo.GetPreviousFolder(Summer).Subtitle));
            Assert.Equal(Summer, Repo.GetChildIdWithMostRecentDate(Root));
            Assert.True(Repo.GetNodeIsMasterFolderByIdAndTableName(Spring, "Folder"));
            Assert.Equal("Home", Repo.GetParentFolderNameForNodeId(Spring));
            Assert.False(Repo.GetFolderIsDownloaded(Spring));
            Assert.Empty(Repo.GetMenuChildItems(Spring));
            // The second connection's BEGIN IMMEDIATE takes SQLite's write lock. The download
            // cannot write, so GetContent returns false. Leaving the using block closes the
            // connection and releases the lock.
            using (var writer = Xamarin.Forms.DependencyService.Get<ISQLiteService>().GetConnection())
            {
                writer.Execute("BEGIN IMMEDIATE"); // another writer holds the database, so the issue's SQL fails
                Assert.False(Run(App.ContentManager.GetContent(Spring)));
            }
            // A failed download leaves the folder not downloaded.
            Assert.False(Repo.GetFolderIsDownloaded(Spring));

            // With the lock released, the same download now succeeds.
            Assert.True(Run(App.ContentManager.GetContent(Spring)));

            Assert.True(Repo.GetFolderIsDownloaded(Spring));
            Assert.Equal(new[] { "Welcome to BrivoLin", "Guidance update: safe practice", "Members' corner" },
                Repo.GetMenuChildItems(Spring).Select(s => s.NodeName));
            Assert.Equal(Spring, Repo.GetMasterParentFolderId(Corner));
            Assert.Equal(Spring, Run(Repo.GetParentFolderIdForNodeIdAsync(Corner)));
            Assert.Equal(new[] { Spring }, Repo.GetFoldersWithTimeStampsByParent().Select(f => f.Key));
            Assert.Equal(new[] { "Spring 2024" }, Run(Repo.GetDownloadedMasterFoldersAsync()).Select(f => f.Name));
            var nested = new List<Structure>();
            Repo.GetStructureNestedChildren(Root, ref nested);
            // Root's nested children are the two issue folders plus Spring's three articles: 2 + 3
            // = 5.
            Assert.Equal(5, nested.Count);
            // A second download of an issue that is already downloaded returns false.
            Assert.False(Run(App.ContentManager.GetContent(Spring)));
        }

        [Fact]
        public void ArticlesOfADownloadedIssueReadBack()
        {
            Start(downloadSpring: true);
            Assert.Equal("Members' corner", Repo.GetTitleForArticleHtml(Corner));
            Assert.Equal("https://members.example/articles/welcome-to-brivolin", Run(Repo.GetArticleTitleAndShareLinkAsync(Welcome)).WebLink);
            Assert.Equal(Welcome, Repo.GetLatestArticleFromIssue(Spring).Id);
            Assert.Equal(new[] { Welcome }, Run(Repo.SearchLocalArticlesAsync("offline")).Select(a => a.Id));
            // The home widget's stored query selects the free article, Welcome.
            var free = Repo.GetArticleHtmlByQuery(Repo.GetWidgetById("w-home-free").DataQuery);
            Assert.Equal((Welcome, true), (free.Id, free.IsFreeContent));
            // A raw query returns all three articles of the Spring issue.
            Assert.Equal(3, Repo.GetArticleHtmlsByQuery("SELECT * FROM ArticleHtml").Count);
        }

        [Fact]
        public void ImagesOfAnIssueReadBackAndDelete()
        {
            Start(downloadSpring: true);
            Assert.Equal("cover-spring-2024.png", Repo.GetImageById("img-cover-spring").Location);
            Assert.Equal("img-welcome", Repo.GetFirstArticleImageId(Welcome));
            Assert.Equal("img-welcome", Repo.GetCoverImageIdForContinuousPublishing(Spring));
            var image = Run(Repo.GetArticleImagesAsync(Welcome)).Single();
            Assert.Equal(("The app on a phone", "BrivoLin"), (image.Caption, image.Source));

            // Deleting the image removes its row, so both the location lookup and the first-image
            // lookup for the article return null.
            Run(Repo.DeleteImageAsync(image));
            Assert.Null(Repo.GetImageLocationById("img-welcome"));
            Assert.Null(Repo.GetFirstArticleImageId(Welcome));
        }

        /// <summary>
        /// The home layout's widgets come back in display order, and their stored queries run once
        /// the node placeholder is filled in.
        /// </summary>
        [Fact]
        public void HomeLayoutWidgetsReadBackInOrderAndTheirQueriesRun()
        {
            Start();
            var layout = Repo.GetWidgetLayoutIdByFolderId(MXConstants.ROOT_NODE);
            Assert.NotNull(Repo.GetWidgetLayoutById(layout));
            Assert.Contains("PhonePaddingHorizontal", Repo.GetWidgetsContainerForLayout(layout).StyleProperties);
            Assert.Equal(new[] { "HeroFullWidth", "CollectionViewWidget", "ArticleHeroWidget", "ControlsWidget" }, Repo.GetWidgetsForLayout(layout).Select(w => w.ClassName));
            // Stored queries carry a [NODE_ID] placeholder, which is replaced here with the quoted
            // root id before the query runs.
            string Query(string widget) => Repo.GetWidgetById(widget).DataQuery.Replace("[NODE_ID]", "'" + MXConstants.ROOT_NODE + "'");
            Assert.Equal("Summer 2024", Repo.GetFolderByQuery(Query("w-home-hero")).Name);
            // The issues widget lists folders newest first.
            Assert.Equal(new[] { "Summer 2024", "Spring 2024" }, Repo.GetFoldersByQuery(Query("w-home-issues")).Select(f => f.Name));
        }

        [Fact]
        public void FormPageRecordsReadBackAndDeletionsAreKeptForTheSync()
        {
            Start();
            LogIn("u-notes");
            var note = Record(Welcome, FormType.NotesBookmarks, "My note");
            // App.UserDataManager saves before the next line reads back, so no wait is needed.
            App.UserDataManager.SaveUserContent(note);
            var saved = Repo.GetUserContentOfTypeForArticleId(Welcome, FormType.NotesBookmarks);
            Assert.Equal(("My note", note.CpdGuid), (saved.Name, Repo.GetUserContentForId(saved.Id).CpdGuid));
            // The user's content timestamp is the UpdateDate of the newest saved record.
            Assert.Equal(note.UpdateDate, Repo.GetUserContentTimeStampForUserId("u-notes"));

            // Unsynced records get negative ids, one below the lowest: the note is -1, the member's records follow.
            var members = new VALMEMEXUserDataManager(Repo, App.Container.Resolve<IEventAggregator>(), App.Container.Resolve<IErrorLog>());
            // This manager saves asynchronously, so each save is awaited by polling the article's
            // record count.
            members.SaveUserContent(Record(Corner, FormType.MCQ, "Quiz"));
            TestDevice.RunUntil(() => Repo.GetUserContentForArticleId(Corner, "u-notes").Count == 1);
            members.SaveUserContent(Record(Corner, FormType.MCQ, "Quiz again"));
            TestDevice.RunUntil(() => Repo.GetUserContentForArticleId(Corner, "u-notes").Count == 2);
            // The ids are strings, so they are ordered as text. The note was -1 and the two quiz
            // records follow as -2 and -3.
            Assert.Equal(new[] { "-1", "-2", "-3" }, Run(Repo.GetAllUnsyncedNewUserContnetRecords("u-notes")).Select(c => c.Id).OrderBy(i => i));

            // Marking a record as deleted hides it from the per-article lookup but keeps it in the
            // user's list with Deleted set, so a later sync can report it.
            Repo.MarkDeletedUserContent(saved.Id);
            Assert.Empty(Repo.GetUserContentForArticleId(Welcome, "u-notes"));
            Assert.True(Repo.GetUserContentForUserId("u-notes").Single(c => c.Id == saved.Id).Deleted);
            // DeleteAllUserContent removes the rows themselves, so no timestamp remains for the
            // user.
            Repo.DeleteAllUserContent(Repo.GetUserContentForUserId("u-notes"));
            Assert.Empty(Repo.GetUserContentForUserId("u-notes"));
            Assert.Null(Repo.GetUserContentTimeStampForUserId("u-notes"));
        }

        [Fact]
        public void FormsQuestionsAndTheIssueTestsReadBack()
        {
            Start(downloadSpring: true);
            // The notes form's Questions field is stored as raw JSON text.
            Assert.Equal("[{\"Id\":1},{\"Id\":2}]", Repo.GetFormForType(FormType.NotesBookmarks).Questions);
            Assert.Equal("UnplannedLearning", Repo.GetFormTypeById("2"));
            Assert.Equal(("LongText", "Your notes"), (Repo.GetFormQuestionTypeById("2"), Repo.GetFormQuestionTextById("2")));
            Assert.Equal("Your notes", Repo.GetQuestionForId("2").QuestionText);
            // Question 5 is inserted here by hand so that its select-list options can be read
            // back.
            Repo.ExecuteSQLCommand("INSERT INTO FormQuestion (Id, InputType, QuestionText, Options) VALUES (5, 'SelectList', 'Type', '[{\"Id\":\"1\",\"Name\":\"Read\",\"Value\":1}]')");
            Assert.Equal("Read", JsonConvert.DeserializeObject<List<BRINOFEN.Base.Models.Util.SelectListItem>>(Repo.GetFormSelectListOptionsForId("5")).Single().Name);

            // The test for Welcome needs 2 correct answers, and its three questions have the
            // correct answers true, false and true.
            var test = Repo.GetTestForArticleId(Welcome);
            Assert.Equal(2, test.ScoreNeeded);
            Assert.Equal(new[] { true, false, true }, JsonConvert.DeserializeObject<List<TestQuestion>>(test.Questions).Select(q => q.CorrectAnswer));
        }

        /// <summary>
        /// Lookups by an unknown id return null, false or None rather than throwing.
        /// </summary>
        [Fact]
        public void UnknownIdsReadAsNull()
        {
            Start(downloadSpring: true);
            Assert.Null(Repo.GetFolder("missing"));
            Assert.Null(Repo.GetFolderName("missing"));
            Assert.False(Repo.GetFolderIsDownloaded("missing"));
            Assert.Equal(ContentPublishingType.None, Run(Repo.GetFolderPublishingType("missing")));
            // Root has no parent folder, and Spring, the oldest issue, has no previous folder.
            Assert.Null(Repo.GetParentFolderForNodeId(Root));
            Assert.Null(Repo.GetPreviousFolder(Spring));
            // Unlike the other lookups, the master parent lookup returns an empty string for an
            // unknown id.
            Assert.Equal("", Repo.GetMasterParentFolderId("missing"));
            Assert.Null(Repo.GetTitleForArticleHtml("missing"));
            Assert.Null(Repo.GetImageById(null));
            Assert.Null(Repo.GetWidgetById("missing"));
            Assert.Null(Repo.GetUserForUserId("missing"));
            Assert.Null(Repo.GetUserContentForId("missing"));
            Assert.Null(Repo.GetQuestionForId("missing"));
            // The pack defines no Formal form, and Corner has no test.
            Assert.Null(Repo.GetFormForType(FormType.Formal));
            Assert.Null(Repo.GetTestForArticleId(Corner));
        }

        [Fact]
        public void FailingPackSqlThrowsAndKeepsNothing()
        {
            Start();
            var pack = new List<string>
            {
                "INSERT OR REPLACE INTO Folder (Id, Name) VALUES ('autumn', 'Autumn 2024')",
                "INSERT INTO Structure (Id, ParentId, NodeId, TableName) VALUES ('autumn', 'app-id-placeholder', 'autumn', 'Folder')",
                "INSERT INTO NoSuchTable VALUES (1)"
            };
            // The third statement fails, and the whole batch is rolled back. The autumn folder is
            // absent and the root keeps its 2 children.
            Assert.ThrowsAny<SQLiteException>(() => Repo.StandaloneBulkTransaction(pack));
            Assert.Null(Repo.GetFolder("autumn"));
            Assert.Equal(2, Repo.GetMenuChildItems(Root).Count);

            // The first two statements alone commit together.
            Repo.StandaloneBulkTransaction(pack.Take(2).ToList());
            Assert.Equal("Autumn 2024", Repo.GetFolder("autumn").Name);
            // ExecuteSQLCommand and its async form report a failed statement by returning false
            // rather than throwing.
            Assert.False(Repo.ExecuteSQLCommand("ALTER TABLE Image ADD ParentId TEXT"));
            Assert.False(Run(Repo.ExecuteSQLCommandAsync("DELETE FROM NoSuchTable")));
            // The failed statement's message is kept in the UpdateError setting.
            Assert.Contains("NoSuchTable", Repo.GetSettingsForKey("UpdateError").Value);
        }
    }
}
