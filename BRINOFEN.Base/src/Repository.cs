using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRINOFEN.Base.Models;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.Enums;
using BRINOFEN.Base.Models.Logging;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Models.Structure;

namespace BRINOFEN.Base
{
    /// <summary>
    /// Every read and write the app makes on its local database. Synchronous members use the
    /// BaseRepository connection, Task members a BaseRepositoryAsync of their own; both open the
    /// same file. Content ids are compared with COLLATE NOCASE, because some callers lowercase
    /// them (MXConstants.ROOT_NODE) and others pass them as stored.
    /// </summary>
    public class Repository : BaseRepository
    {
        private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fffffff";
        private const string FORCED_DOWNLOAD_KEY = "HasForcedUserContentDownloadOnInitialStart";
        private const string TEXT_SIZE_KEY = "TextSizePreset";

        // Structure rows with the name, date and flags of the Folder or ArticleHtml they point at.
        private const string NODE_SQL = "SELECT s.Id, s.ParentId, s.NodeId, s.TableName, s.[Group], " +
            "COALESCE(f.Name, a.Name) AS NodeName, COALESCE(f.PublishedDate, a.PublishedDate) AS NodePublishedDate, " +
            "IFNULL(f.IsMasterFolder, 0) AS NodeIsMasterFolder, COALESCE(f.IsDownloaded, a.IsDownloaded, 1) AS IsDownloaded " +
            "FROM Structure s LEFT JOIN Folder f ON s.TableName = 'Folder' AND f.Id = s.NodeId COLLATE NOCASE " +
            "LEFT JOIN ArticleHtml a ON s.TableName = 'ArticleHtml' AND a.Id = s.NodeId COLLATE NOCASE ";
        private const string CHILDREN_OF = "WHERE s.ParentId = ? COLLATE NOCASE";
        private const string CHILD_ORDER = " ORDER BY s.SortOrder, s.rowid";
        // Tree lists every node below the parameter, at any depth.
        private const string TREE_SQL = "WITH RECURSIVE Tree(NodeId) AS (SELECT NodeId FROM Structure WHERE ParentId = ? COLLATE NOCASE " +
            "UNION SELECT s.NodeId FROM Structure s JOIN Tree t ON s.ParentId = t.NodeId COLLATE NOCASE) ";
        private const string PARENT_FOLDER_SQL = "SELECT f.* FROM Folder f JOIN Structure s ON f.Id = s.ParentId COLLATE NOCASE " +
            "WHERE s.NodeId = ? COLLATE NOCASE ORDER BY s.rowid LIMIT 1";
        private const string FOLDER_SQL = "SELECT * FROM Folder WHERE Id = ? COLLATE NOCASE";
        private const string ARTICLE_SQL = "SELECT * FROM ArticleHtml WHERE Id = ? COLLATE NOCASE";
        private const string IMAGE_SQL = "SELECT * FROM Image WHERE Id = ? COLLATE NOCASE";
        private const string WIDGETS_OF_LAYOUT = "SELECT * FROM Widget WHERE WidgetLayoutId = ? COLLATE NOCASE AND ClassName ";
        private const string CURRENT_USER_SQL = "SELECT * FROM User WHERE IsCurrentUser = 1 ";
        private const string BY_LAST_LOGIN = " ORDER BY LastAuth DESC LIMIT 1";
        private const string LIVE_USER_CONTENT = " AND IFNULL(Deleted, 0) <> 1";

        private readonly BaseRepositoryAsync asyncRepository = new BaseRepositoryAsync();

        /// <summary>
        /// Carries one value out of a query (SELECT … AS Value), since the base queries map rows
        /// onto IContentNode types.
        /// </summary>
        private sealed class ValueRow : IContentNode
        {
            public string Id { get; set; }
            public string Value { get; set; }
        }

        private string GetValue(string query, params object[] args) => GetQuery<ValueRow>(query, args)?.FirstOrDefault()?.Value;

        private T GetFirst<T>(string query, params object[] args) where T : class, IContentNode, new() =>
            GetQuery<T>(query, args)?.FirstOrDefault();

        private async Task<T> GetFirstAsync<T>(string query, params object[] args) where T : class, IContentNode, new() =>
            (await asyncRepository.GetQueryAsync<T>(query, args))?.FirstOrDefault();

        // A table name from Structure.TableName or a caller, quoted as an identifier.
        private static string Table(string name) => "[" + name?.Replace("]", "]]") + "]";

        private void SetSetting(string key, string value) =>
            ExecuteScalarCommand("INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES(?, ?)", key, value);

        #region Raw SQL, settings and app

        /// <summary>
        /// Errors are swallowed (false), which the migrations rely on when they add a column twice.
        /// </summary>
        public bool ExecuteSQLCommand(string sql) => ExecuteScalarCommand(sql);

        public Task<bool> ExecuteSQLCommandAsync(string sql) => asyncRepository.ExecuteScalarCommand(sql);

        /// <summary>
        /// All commands or none; a failure is rethrown after the rollback.
        /// </summary>
        public void StandaloneBulkTransaction(List<string> commands) => Transaction(commands);

        /// <summary>
        /// The Settings value 'DataBaseVersion'; 0 when it is missing.
        /// </summary>
        public int GetCurrentDBVersion() => int.TryParse(GetSettingsForKey("DataBaseVersion")?.Value, out var version) ? version : 0;

        public Settings GetSettingsForKey(string key) => GetFirst<Settings>("SELECT * FROM Settings WHERE [Key] = ?", key);

        /// <summary>
        /// The folder at the top of the content tree, which no Structure row lists as a child; null
        /// until the first content pack has been stored.
        /// </summary>
        public string GetRootNodeId() => GetValue("SELECT f.Id AS Value FROM Folder f WHERE NOT EXISTS " +
            "(SELECT 1 FROM Structure s WHERE s.NodeId = f.Id COLLATE NOCASE) ORDER BY f.rowid LIMIT 1");

        public void SetTextSizePreset(string size) => SetSetting(TEXT_SIZE_KEY, size);

        public string GetTextSizePreset() => GetSettingsForKey(TEXT_SIZE_KEY)?.Value;

        /// <summary>
        /// Clears the content, the users and their records, so the app starts over with the initial
        /// download. The schema, its version and the other settings (such as CDNUrl) stay.
        /// </summary>
        public void ResetAppDatabase()
        {
            foreach (var table in new[] { "Structure", "Folder", "ArticleHtml", "Image", "Widget", "WidgetLayout", "MCQTest", "UserContent", "User", "ErrorLog" })
            {
                ExecuteScalarCommand("DELETE FROM " + Table(table));
            }
            ExecuteScalarCommand("DELETE FROM Settings WHERE [Key] = ?", FORCED_DOWNLOAD_KEY);
        }

        public bool HasForcedUserContentDownloadOnInitialStart() => GetSettingsForKey(FORCED_DOWNLOAD_KEY)?.Value == "1";

        public void SetHasForcedUserContentDownloadOnInitialStart(bool value) => SetSetting(FORCED_DOWNLOAD_KEY, value ? "1" : "0");

        /// <summary>
        /// Keeps the value under key in Settings; a later value replaces it.
        /// </summary>
        public void LogError(string key, string value) => SetSetting(key, value);

        public void LogLocalError(string message, string stackTrace, string appId) =>
            InsertValue(new ErrorLogModel { ExceptionMessage = message, StackTrace = stackTrace, AppId = appId, DateStamp = DateTime.UtcNow.ToString(DATE_FORMAT) });

        public Task<List<ErrorLogModel>> GetLocalErrorLogAsync() => asyncRepository.GetQueryAsync<ErrorLogModel>("SELECT * FROM ErrorLog ORDER BY Id");

        #endregion

        #region Users

        /// <summary>
        /// The user marked current who logged in last; null when nobody is logged in.
        /// </summary>
        public AppUser GetCurrentUser() => GetFirst<AppUser>(CURRENT_USER_SQL + BY_LAST_LOGIN);

        public Task<AppUser> GetCurrentUserAsync() => GetFirstAsync<AppUser>(CURRENT_USER_SQL + BY_LAST_LOGIN);

        public Task<AppUser> GetIsAuthorizedCurrentUserAsync() => GetFirstAsync<AppUser>(CURRENT_USER_SQL + "AND IsAuthorized = 1" + BY_LAST_LOGIN);

        public string GetCurrentUserId() => GetCurrentUser()?.Id;

        /// <summary>
        /// The user who logged in on this device before the current one; null when there is none.
        /// </summary>
        public string GetPreviousUserId() =>
            GetValue("SELECT Id AS Value FROM User WHERE Id <> IFNULL(?, '') COLLATE NOCASE" + BY_LAST_LOGIN, GetCurrentUserId());

        public AppUser GetUserForUserId(string id) => GetObject<AppUser>(id);

        public int InsertUserInfo(AppUser user) => InsertValue(user);

        public int UpdateUserInfo(AppUser user) => UpdateValue(user);

        public int SaveUserInfo(AppUser user) => WriteValue(user);

        public Task UpdateUserPermissionListAsync(string userId, string permissionList) =>
            asyncRepository.ExecuteScalarCommand("UPDATE User SET PermissionList = ? WHERE Id = ? COLLATE NOCASE", permissionList, userId);

        public string GetCurrentUserActiveCPDYear() => GetCurrentUser()?.ActiveCPDYear;

        /// <summary>
        /// The last CPD year the user submitted.
        /// </summary>
        public string GetCurrentUserCPDYear() => GetCurrentUser()?.CPDYear;

        public void SetCurrentUserActiveCPDYear(int year) =>
            ExecuteScalarCommand("UPDATE User SET ActiveCPDYear = ? WHERE Id = ?", year.ToString(), GetCurrentUserId());

        public void SetLastSubmittedCPDYear(int year) =>
            ExecuteScalarCommand("UPDATE User SET CPDYear = ? WHERE Id = ?", year.ToString(), GetCurrentUserId());

        #endregion

        #region Content tree

        /// <summary>
        /// The Structure rows under parentId in their stored order; names are not filled in.
        /// </summary>
        public List<Structure> GetChildrenNodeIdAndTableName(string parentId) =>
            GetQuery<Structure>("SELECT * FROM Structure s " + CHILDREN_OF + CHILD_ORDER, parentId);

        public Task<List<Structure>> GetChildrenNodeIdAndTableNameAsync(string parentId) =>
            asyncRepository.GetQueryAsync<Structure>("SELECT * FROM Structure s " + CHILDREN_OF + CHILD_ORDER, parentId);

        /// <summary>
        /// The children of parentId with their names, dates and flags, in their stored order.
        /// </summary>
        public Task<List<Structure>> GetChildStructureNodesAsync(string parentId) =>
            asyncRepository.GetQueryAsync<Structure>(NODE_SQL + CHILDREN_OF + CHILD_ORDER, parentId);

        public Task<List<Structure>> GetChildStructureNodesOfGroupAsync(string group) =>
            asyncRepository.GetQueryAsync<Structure>(NODE_SQL + "WHERE s.[Group] = ?" + CHILD_ORDER, group);

        /// <summary>
        /// The node nodeId of tableName with its name, date and flags; empty when its row is gone.
        /// </summary>
        public Task<List<Structure>> GetChildStructureNodesWithNameAsync(string nodeId, string tableName) =>
            asyncRepository.GetQueryAsync<Structure>(NODE_SQL + "WHERE s.NodeId = ? COLLATE NOCASE AND s.TableName = ? " +
                "AND COALESCE(f.Id, a.Id) IS NOT NULL" + CHILD_ORDER, nodeId, tableName);

        /// <summary>
        /// Adds every Structure row below parentId to nodes, going down through folders.
        /// </summary>
        public void GetStructureNestedChildren(string parentId, ref List<Structure> nodes)
        {
            foreach (var child in GetChildrenNodeIdAndTableName(parentId) ?? new List<Structure>())
            {
                nodes.Add(child);
                if (child.TableName != null && child.TableName.Contains("Folder"))
                {
                    GetStructureNestedChildren(child.NodeId, ref nodes);
                }
            }
        }

        public List<Structure> GetMenuItems(string parentId) => GetMenuChildItems(parentId);

        public List<Structure> GetMenuChildItems(string parentId) => GetQuery<Structure>(NODE_SQL + CHILDREN_OF + CHILD_ORDER, parentId);

        public string GetNodeNameByIdAndTableName(string id, string tableName) =>
            GetValue("SELECT Name AS Value FROM " + Table(tableName) + " WHERE Id = ? COLLATE NOCASE", id);

        public string GetNodeGroupByIdAndTableName(string id, string tableName) =>
            GetValue("SELECT [Group] AS Value FROM " + Table(tableName) + " WHERE Id = ? COLLATE NOCASE", id);

        public bool GetNodeIsMasterFolderByIdAndTableName(string id, string tableName) =>
            GetValue("SELECT IsMasterFolder AS Value FROM " + Table(tableName) + " WHERE Id = ? COLLATE NOCASE", id) == "1";

        public string GetPublishedDateByIdAndTableName(string id, string tableName) =>
            GetValue("SELECT PublishedDate AS Value FROM " + Table(tableName) + " WHERE Id = ? COLLATE NOCASE", id);

        /// <summary>
        /// NodeName and NodePublishedDate of the node; both empty when its row is gone.
        /// </summary>
        public Structure GetNodeNameAndPublishedDateByIdAndTableName(string id, string tableName) =>
            GetFirst<Structure>("SELECT Id, Id AS NodeId, Name AS NodeName, PublishedDate AS NodePublishedDate FROM " + Table(tableName) +
                " WHERE Id = ? COLLATE NOCASE", id) ?? new Structure { Id = id, NodeId = id, TableName = tableName };

        public bool IsFolder(string id) => GetValue("SELECT Id AS Value FROM Folder WHERE Id = ? COLLATE NOCASE", id) != null;

        public string GetFirstChild(string nodeId) =>
            GetValue("SELECT s.NodeId AS Value FROM Structure s " + CHILDREN_OF + CHILD_ORDER + " LIMIT 1", nodeId);

        public string GetChildIdWithMostRecentDate(string folderId) =>
            GetFirst<Structure>(NODE_SQL + CHILDREN_OF + " ORDER BY NodePublishedDate DESC LIMIT 1", folderId)?.NodeId;

        #endregion

        #region Folders

        public Folder GetFolder(string id) => GetFirst<Folder>(FOLDER_SQL, id);

        public Folder GetFolderName(string id) => GetFolder(id);

        public Folder GetFolderNameAndIsMaster(string id) => GetFolder(id);

        public Folder GetFolderByQuery(string sql) => GetQuery<Folder>(sql)?.FirstOrDefault();

        public List<Folder> GetFoldersByQuery(string sql) => GetQuery<Folder>(sql);

        public bool GetFolderIsDownloaded(string id) => GetFolder(id)?.IsDownloaded ?? false;

        /// <summary>
        /// The folder's ContentPublishingType; None when it has none or the name is unknown.
        /// </summary>
        public async Task<ContentPublishingType> GetFolderPublishingType(string id)
        {
            var folder = await GetFirstAsync<Folder>(FOLDER_SQL, id);
            return Enum.TryParse(folder?.ContentPublishingType, out ContentPublishingType type) ? type : ContentPublishingType.None;
        }

        /// <summary>
        /// (Id, UpdatedTimeStamp) of every downloaded issue, for the server to send their updates.
        /// </summary>
        public List<KeyValuePair<string, string>> GetFoldersWithTimeStampsByParent() =>
            GetQuery<Folder>("SELECT * FROM Folder WHERE IsMasterFolder = 1 AND IsDownloaded = 1 ORDER BY rowid")
                ?.Select(f => new KeyValuePair<string, string>(f.Id, f.UpdatedTimeStamp)).ToList();

        /// <summary>
        /// The newest PublishedDate of the folders below parentId, at any depth.
        /// </summary>
        public string GetDateForLatestFolderByParent(string parentId) =>
            GetValue(TREE_SQL + "SELECT MAX(f.PublishedDate) AS Value FROM Folder f JOIN Tree t ON f.Id = t.NodeId COLLATE NOCASE", parentId);

        public Folder GetLatestFolderByParent(string parentId) =>
            GetFirst<Folder>(TREE_SQL + "SELECT f.* FROM Folder f JOIN Tree t ON f.Id = t.NodeId COLLATE NOCASE ORDER BY f.PublishedDate DESC LIMIT 1", parentId);

        /// <summary>
        /// The sibling folder published last before folderId; null for the oldest one.
        /// </summary>
        public Folder GetPreviousFolder(string folderId) =>
            GetFirst<Folder>("SELECT f.* FROM Structure c JOIN Folder cf ON cf.Id = c.NodeId COLLATE NOCASE " +
                "JOIN Structure s ON s.ParentId = c.ParentId COLLATE NOCASE AND s.TableName = 'Folder' " +
                "JOIN Folder f ON f.Id = s.NodeId COLLATE NOCASE " +
                "WHERE c.NodeId = ? COLLATE NOCASE AND f.PublishedDate < cf.PublishedDate ORDER BY f.PublishedDate DESC LIMIT 1", folderId);

        /// <summary>
        /// The folder directly above nodeId; null for the root or an unknown node.
        /// </summary>
        public Folder GetParentFolderForNodeId(string nodeId) => GetFirst<Folder>(PARENT_FOLDER_SQL, nodeId);

        public async Task<string> GetParentFolderIdForNodeIdAsync(string nodeId) => (await GetFirstAsync<Folder>(PARENT_FOLDER_SQL, nodeId))?.Id;

        public string GetParentFolderNameForNodeId(string nodeId) => GetParentFolderForNodeId(nodeId)?.Name;

        /// <summary>
        /// The nearest master folder (issue) above nodeId; null when there is none.
        /// </summary>
        public Folder GetParentMasterFolderForNodeId(string nodeId)
        {
            var folder = GetParentFolderForNodeId(nodeId);
            while (folder != null && !folder.IsMasterFolder)
            {
                folder = GetParentFolderForNodeId(folder.Id);
            }
            return folder;
        }

        public async Task<Folder> GetParentMasterFolderForNodeIdAsync(string nodeId)
        {
            var folder = await GetFirstAsync<Folder>(PARENT_FOLDER_SQL, nodeId);
            while (folder != null && !folder.IsMasterFolder)
            {
                folder = await GetFirstAsync<Folder>(PARENT_FOLDER_SQL, folder.Id);
            }
            return folder;
        }

        /// <summary>
        /// The id of the nearest master folder above nodeId; empty when the node is not in the tree.
        /// </summary>
        public string GetMasterParentFolderId(string nodeId) => GetParentMasterFolderForNodeId(nodeId)?.Id ?? string.Empty;

        public Task<List<Folder>> GetDownloadedMasterFoldersAsync() =>
            asyncRepository.GetQueryAsync<Folder>("SELECT * FROM Folder WHERE IsMasterFolder = 1 AND IsDownloaded = 1");

        /// <summary>
        /// The folders at the top of the content tree, which no Structure row lists as a child: the
        /// root folder alone when the app has one publication (the menu's "ALL ISSUES" is this root,
        /// and its children are the issues).
        /// </summary>
        public async Task<List<string>> GetMultipleRootNodeIdsAsync()
        {
            var nodes = await asyncRepository.GetQueryAsync<Folder>("SELECT f.* FROM Folder f WHERE NOT EXISTS " +
                "(SELECT 1 FROM Structure s WHERE s.NodeId = f.Id COLLATE NOCASE) ORDER BY f.rowid");
            return nodes?.Select(f => f.Id).ToList() ?? new List<string>();
        }

        #endregion

        #region Articles

        public ArticleHtml GetArticleHtmlByQuery(string sql) => GetQuery<ArticleHtml>(sql)?.FirstOrDefault();

        public List<ArticleHtml> GetArticleHtmlsByQuery(string sql) => GetQuery<ArticleHtml>(sql);

        /// <summary>
        /// The most recently published article below folderId, at any depth.
        /// </summary>
        public ArticleHtml GetLatestArticleFromIssue(string folderId) =>
            GetFirst<ArticleHtml>(TREE_SQL + "SELECT a.* FROM ArticleHtml a JOIN Tree t ON a.Id = t.NodeId COLLATE NOCASE ORDER BY a.PublishedDate DESC LIMIT 1", folderId);

        public Task<ArticleHtml> GetArticleTitleAndShareLinkAsync(string id) => GetFirstAsync<ArticleHtml>(ARTICLE_SQL, id);

        public string GetTitleForArticleHtml(string id) => GetValue("SELECT Name AS Value FROM ArticleHtml WHERE Id = ? COLLATE NOCASE", id);

        /// <summary>
        /// Articles whose title, summary or text contains query, newest first.
        /// </summary>
        public Task<List<ArticleHtml>> SearchLocalArticlesAsync(string query)
        {
            var pattern = "%" + query + "%";
            return asyncRepository.GetQueryAsync<ArticleHtml>("SELECT Id, Name, Summary, PublishedDate, ImageId FROM ArticleHtml " +
                "WHERE Name LIKE ? OR Summary LIKE ? OR Html LIKE ? ORDER BY PublishedDate DESC", pattern, pattern, pattern);
        }

        #endregion

        #region Images

        public Image GetImageById(string id) => GetFirst<Image>(IMAGE_SQL, id);

        public Image GetImageLocationById(string id) => GetFirst<Image>(IMAGE_SQL, id);

        public string GetFirstArticleImageId(string articleId) =>
            GetValue("SELECT Id AS Value FROM Image WHERE ParentId = ? COLLATE NOCASE ORDER BY rowid LIMIT 1", articleId);

        /// <summary>
        /// The picture of the newest article below folderId that has one: its ImageId, or else its
        /// first image.
        /// </summary>
        public string GetCoverImageIdForContinuousPublishing(string folderId) =>
            GetValue(TREE_SQL + "SELECT c.Value FROM (SELECT COALESCE(NULLIF(a.ImageId, ''), (SELECT i.Id FROM Image i " +
                "WHERE i.ParentId = a.Id COLLATE NOCASE ORDER BY i.rowid LIMIT 1)) AS Value, a.PublishedDate AS PublishedDate " +
                "FROM ArticleHtml a JOIN Tree t ON a.Id = t.NodeId COLLATE NOCASE) c WHERE c.Value IS NOT NULL ORDER BY c.PublishedDate DESC LIMIT 1", folderId);

        public Task<List<Image>> GetArticleImagesAsync(string articleId) =>
            asyncRepository.GetQueryAsync<Image>("SELECT * FROM Image WHERE ParentId = ? COLLATE NOCASE ORDER BY rowid", articleId);

        public Task<int> DeleteImageAsync(Image image) => asyncRepository.DeleteValueAsync(image);

        #endregion

        #region Widgets

        public Widget GetWidgetById(string id) => GetFirst<Widget>("SELECT * FROM Widget WHERE Id = ? COLLATE NOCASE", id);

        /// <summary>
        /// The layout's widgets in their order, without its WidgetsContainer.
        /// </summary>
        public List<Widget> GetWidgetsForLayout(string layoutId) =>
            GetQuery<Widget>(WIDGETS_OF_LAYOUT + "<> 'WidgetsContainer' ORDER BY Position, rowid", layoutId);

        public Widget GetWidgetsContainerForLayout(string layoutId) =>
            GetFirst<Widget>(WIDGETS_OF_LAYOUT + "= 'WidgetsContainer' ORDER BY Position, rowid LIMIT 1", layoutId);

        public WidgetLayout GetWidgetLayoutById(string id) => GetFirst<WidgetLayout>("SELECT * FROM WidgetLayout WHERE Id = ? COLLATE NOCASE", id);

        public string GetWidgetLayoutIdByFolderId(string folderId) =>
            GetValue("SELECT WidgetLayoutId AS Value FROM Folder WHERE Id = ? COLLATE NOCASE", folderId);

        #endregion

        #region User content

        /// <summary>
        /// All of the user's records, those marked deleted too (they are synced as deleted).
        /// </summary>
        public List<UserContent> GetUserContentForUserId(string userId) =>
            GetQuery<UserContent>("SELECT * FROM UserContent WHERE UserId = ? COLLATE NOCASE", userId);

        public List<UserContent> GetUserContentForArticleId(string articleId, string userId) =>
            GetQuery<UserContent>("SELECT * FROM UserContent WHERE ArticleId = ? COLLATE NOCASE AND UserId = ? COLLATE NOCASE" + LIVE_USER_CONTENT, articleId, userId);

        public UserContent GetUserContentForId(string id) => GetObject<UserContent>(id);

        /// <summary>
        /// The current user's latest record of this type for the article; null when there is none.
        /// </summary>
        public UserContent GetUserContentOfTypeForArticleId(string articleId, FormType type) =>
            GetFirst<UserContent>("SELECT * FROM UserContent WHERE ArticleId = ? COLLATE NOCASE AND ContentType = ? COLLATE NOCASE " +
                "AND UserId = ? COLLATE NOCASE" + LIVE_USER_CONTENT + " ORDER BY UpdateDate DESC", articleId, type.ToString(), GetCurrentUserId());

        /// <summary>
        /// The latest UpdateDate of the user's records; null when there are none (never synced).
        /// </summary>
        public string GetUserContentTimeStampForUserId(string userId) =>
            GetValue("SELECT MAX(UpdateDate) AS Value FROM UserContent WHERE UserId = ? COLLATE NOCASE", userId);

        /// <summary>
        /// A new record (no id yet) gets the next negative id, unsynced until the server numbers it;
        /// the numbered copy that comes down replaces the unsynced one with its CpdGuid.
        /// </summary>
        public int SaveUserContent(UserContent userContent)
        {
            if (userContent.Id == null)
                userContent.Id = (int.Parse(GetValue("SELECT MIN(IFNULL(MIN(CAST(Id AS INTEGER)), 0), 0) AS Value FROM UserContent")) - 1).ToString();
            else if (!userContent.Id.StartsWith("-") && !string.IsNullOrEmpty(userContent.CpdGuid))
                ExecuteScalarCommand("DELETE FROM UserContent WHERE CpdGuid = ? COLLATE NOCASE AND Id LIKE '-%'", userContent.CpdGuid);
            return WriteValue(userContent);
        }

        /// <summary>
        /// Marks the record deleted and stamps it, so the deletion is synced.
        /// </summary>
        public void MarkDeletedUserContent(string id) =>
            ExecuteScalarCommand("UPDATE UserContent SET Deleted = 1, UpdateDate = ? WHERE Id = ?", DateTime.UtcNow.ToString(DATE_FORMAT), id);

        public void DeleteAllUserContent(List<UserContent> userContents)
        {
            foreach (var userContent in userContents ?? new List<UserContent>())
            {
                DeleteValue(userContent);
            }
        }

        /// <summary>
        /// The user's records that still carry a negative id, i.e. the server has not numbered yet.
        /// </summary>
        public Task<List<UserContent>> GetAllUnsyncedNewUserContnetRecords(string userId) =>
            asyncRepository.GetQueryAsync<UserContent>("SELECT * FROM UserContent WHERE UserId = ? COLLATE NOCASE AND Id LIKE '-%'", userId);

        #endregion

        #region Forms and tests

        public Form GetFormForType(FormType type) => GetFirst<Form>("SELECT * FROM Form WHERE FormType = ? COLLATE NOCASE", type.ToString());

        public FormQuestion GetQuestionForId(string id) => GetFirst<FormQuestion>("SELECT * FROM FormQuestion WHERE Id = ?", id);

        public string GetFormQuestionTextById(string id) => GetQuestionForId(id)?.QuestionText;

        public string GetFormQuestionTypeById(string id) => GetQuestionForId(id)?.InputType;

        /// <summary>
        /// The FormType name of the form with this id.
        /// </summary>
        public string GetFormTypeById(string id) => GetValue("SELECT FormType AS Value FROM Form WHERE Id = ?", id);

        public string GetFormSelectListOptionsForId(string id) => GetQuestionForId(id)?.Options;

        public McqTest GetTestForArticleId(string articleId) => GetFirst<McqTest>("SELECT * FROM MCQTest WHERE ArticleId = ? COLLATE NOCASE", articleId);

        #endregion
    }
}
