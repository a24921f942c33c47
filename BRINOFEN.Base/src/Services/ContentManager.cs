/*
 * Downloads content packs from a content endpoint and applies them to the local database and image
 * store, and also removes a downloaded folder tree. The public download methods POST to a URL
 * built from a configured base plus a fixed path, and publish progress, reload or analytics
 * events. On success they call HandleRetrievedData, which works on the DownloadsSandbox folder in
 * a fixed order: extract dataPack.zip, copy images, back up and clear structure nodes on updates,
 * run the SQL command list in one transaction, delete listed images, and remove the sandbox. The
 * constructors must run BuildContentUrls before the URL fields are used, because until then those
 * fields hold only relative paths.
 */
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Models.Enums;
using BRINOFEN.Base.Models.Structure;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Services.UserData;
using Newtonsoft.Json;
using Prism.Services;
using Newtonsoft.Json.Linq;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.Services
{
    public class ContentManager : IContentManager
    {
        /// <summary>
        /// Database version read once in the constructor and sent with every download request;
        /// nothing in this class refreshes it.
        /// </summary>
        int _dbVersion;        

        #region Members

        /// <summary>
        /// Prefix joined with a Structure row's TableName in CollectChildNodes to find the model
        /// type to instantiate.
        /// </summary>
        private static readonly string _modelsNamespace = "BRINOFEN.Base.Models";
        /// <summary>
        /// Settings key whose value, when present and not blank, becomes the base of every endpoint
        /// URL.
        /// </summary>
        private string dataDomainKey = "CDNUrl";
        /// <summary>
        /// Folder name used both as the zip's location and as its extraction target, and deleted
        /// whole by Cleanup once a pack is handled.
        /// </summary>
        private string downloadsFolder = "DownloadsSandbox";
        private string newContentDownloadsSandbox = "NewContentDownloadsSandbox ";
        private string dataPackZipName = "dataPack.zip";
        /// <summary>
        /// JSON files expected inside the extracted pack. Each holds a JSON array of strings: SQL
        /// commands, folder ids whose structure nodes are cleared before an update, or image
        /// locations to delete.
        /// </summary>
        private string syncDBSQLCommandsFile = "sync.json";
        private string syncDBSQLClearIssuesToUpdate = "issuesToUpdate.json";
        private string limitedSyncDBSQLCommandsFile = "syncLimited.json";
        private string allRemainingSyncDBSQLCommandsFile = "syncRemaining.json";
        private string removeImagesJsonFile = "remimages.json";
        /// <summary>
        /// Relative endpoint paths; BuildContentUrls prefixes each with the base URL, so they are
        /// full URLs only after that has run once.
        /// </summary>
        private string getInitialContentUrl = "/services/ContentEndpoint/GetInitialAppContentPack/";
        private string updateContentUrl = "/services/ContentEndpoint/GetAppUpdatesPack";
        private string getIssueContentUrl = "/services/ContentEndpoint/GetIssuePack/";
        private string checkForNewContentUrl = "/services/ContentEndpoint/GetNewAppContentPack/";

        private readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAnalytics _analytics;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Only reads the database version; the URL fields keep their relative paths and the event,
        /// analytics and error services stay unset, so this instance suits only members that use
        /// none of them.
        /// </summary>
        public ContentManager(Repository contentRepository)
        {
            _contentRepository = contentRepository;
            _dbVersion = _contentRepository.GetCurrentDBVersion();
        }

        /// <summary>
        /// No dialog service is set here, so GetContent's offline alert needs the other
        /// constructor.
        /// </summary>
        public ContentManager(Repository contentRepository, IEventAggregator eventAggregator, IAnalytics analytics, IErrorLog errorLog)
        {
            _eventAggregator = eventAggregator;
            _analytics = analytics;
            _contentRepository = contentRepository;
            _errorLog = errorLog;
            _dbVersion = _contentRepository.GetCurrentDBVersion();
            BuildContentUrls(_contentRepository);
        }

        public ContentManager(Repository contentRepository, IEventAggregator eventAggregator, IAnalytics analytics, IPageDialogService dialogService, IErrorLog errorLog)
        {
            _eventAggregator = eventAggregator;
            _analytics = analytics;
            _contentRepository = contentRepository;
            _dialogService = dialogService;
            _errorLog = errorLog;
            _dbVersion = _contentRepository.GetCurrentDBVersion();
            BuildContentUrls(_contentRepository);
        }

        #endregion Constructor

        /// <summary>
        /// Looks up the CDNUrl setting and uses a built-in base address when it is missing or
        /// blank. It rewrites the fields in place, so a second call would prefix the base again.
        /// </summary>
        private void BuildContentUrls(Repository contentRepository)
        {
            Settings settingsItem = _contentRepository.GetSettingsForKey(dataDomainKey);
            string baseUrl = string.Empty;

            if (settingsItem == null || string.IsNullOrWhiteSpace(settingsItem.Value))
            {
                baseUrl = "https://cdn.contenthost.example";
            }
            else
            {
                baseUrl = settingsItem.Value;
            }

            // With base B, the issue URL becomes B + "/services/ContentEndpoint/GetIssuePack/";
            // GetContent later appends the folder id to that.
            getInitialContentUrl = baseUrl + getInitialContentUrl;
            getIssueContentUrl = baseUrl + getIssueContentUrl;
            updateContentUrl = baseUrl + updateContentUrl;
            checkForNewContentUrl = baseUrl + checkForNewContentUrl;
        }

        /// <summary>
        /// Requests the starting pack for the app's root parent and stores it. Any exception is
        /// swallowed and the storage result is discarded, so callers learn nothing about failure.
        /// </summary>
        public async Task DownloadInitialDataPack(ContentPublishingType contentType)
        {
            try
            {
                // The RootParentId application resource is appended to the path, which ends in a
                // slash.
                string getStartUrl = getInitialContentUrl + (string)Application.Current.Resources["RootParentId"];
                HttpService httpService = new HttpService(_errorLog, _contentRepository);
                string fileResponse = await httpService.ManagedDownloadFilePost(getStartUrl, contentType, _dbVersion);

                // A response containing "Error:" is treated as a failed download, and the sandbox
                // is then not processed.
                if (!fileResponse.Contains("Error:"))
                {
                    bool dataStored = await HandleRetrievedData(true, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Downloads and stores one issue folder and returns whether its SQL commands were stored.
        /// It returns false, without any request, when the folder is already marked downloaded or
        /// when the network is down; in the second case an alert is shown first.
        /// </summary>
        public async Task<bool> GetContent(string folderId)
        {
            if (_contentRepository.GetFolderIsDownloaded(folderId))
            {
                return false;
            }

            if (NetworkService.CheckNetworkStatus() == false)
            {
                await _dialogService.DisplayAlertAsync("No Connection", "Please connect to the internet in order to download this issue", "OK");
                return false;
            }

            // This flag is set to false again after the download; the progress bar gets 0, 0.35,
            // 0.7 and 1 as the steps pass.
            Application.Current.Properties["IsDonloadingInProgress"] = true;
            _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0);

            string getContentURL = getIssueContentUrl + folderId;

            _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0.35);
            HttpService httpService = new HttpService(_errorLog, _contentRepository);
            string fileResponse = await httpService.DownloadFilePost(getContentURL, ContentPublishingType.IssueBased, _dbVersion);
            _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0.7);
            bool dataStored = false;

            // On an error response dataStored stays false, but the progress still reaches 1 and
            // the flag is still cleared.
            if (!fileResponse.Contains("Error:"))
            {
                dataStored = await HandleRetrievedData(true, true);
            }

            _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(1);
            Application.Current.Properties["IsDonloadingInProgress"] = false;

            // The download_issue analytics event is sent whether or not the data was stored.
            PushEvent(folderId);

            return dataStored;
        }

        /// <summary>
        /// Sends every stored folder with its time stamp to the updates endpoint and applies the
        /// returned pack as an update. It returns false when offline or when nothing was stored,
        /// and never throws from the download or storage step.
        /// </summary>
        public async Task<bool> UpdateContent(bool checkForNewContetWhenDone = false)
        {
            if (NetworkService.CheckNetworkStatus() == false)
            {
                return false;
            }

            bool contentIsUpdated = false;

            try
            {
                // When this returns null no request is made, but CheckForNewContent can still run
                // below.
                List<KeyValuePair<string, string>> foldersWithTimeStamps = _contentRepository.GetFoldersWithTimeStampsByParent();

                if (foldersWithTimeStamps != null)
                {
                    HttpService httpService = new HttpService(_errorLog, _contentRepository);
                    string fileResponse = await httpService.DownloadFilePost(updateContentUrl, ContentPublishingType.None, _dbVersion, foldersWithTimeStamps);

                    if (!fileResponse.Contains("Error:"))
                    {
                        // isUpdate true makes HandleRetrievedData back up and clear the structure
                        // nodes of issue-based folders first, and restore them if the SQL step
                        // fails.
                        contentIsUpdated = await HandleRetrievedData(true, true, "", true);

                        // When a new-content check follows, the reload event is left to
                        // CheckForNewContent, which always publishes it.
                        if (checkForNewContetWhenDone == false)
                        {
                            _eventAggregator.GetEvent<ReloadCarouselContentEvent>().Publish(true);
                        }

                    }
                }
            }
            catch (Exception)
            {
            }

            // CheckForNewContent is async void and is not awaited, so this method returns before
            // that check finishes.
            if (checkForNewContetWhenDone)
            {
                CheckForNewContent();
            }

            return contentIsUpdated;
        }

        /// <summary>
        /// Asks the new-content endpoint for packs newer than the value read for the root parent,
        /// stores any result, and then always publishes the carousel reload and menu reset events.
        /// Callers cannot await it or see its outcome.
        /// </summary>
        public async void CheckForNewContent()
        {
            // Despite its name, parentId holds the value returned by
            // GetDateForLatestFolderByParent; when it is blank the method returns before any
            // request or event.
            string parentId = _contentRepository.GetDateForLatestFolderByParent((string)Application.Current.Resources["RootParentId"]);

            if (string.IsNullOrWhiteSpace(parentId))
            {
                return;
            }

            string checkContentUrl = checkForNewContentUrl + (string)Application.Current.Resources["RootParentId"];

            ContentPublishingType overrideContentType = ContentPublishingType.None;

            // The OverrideCheckNewContentType resource makes the request ask for IssueBased
            // content instead of None.
            if ((bool)Application.Current.Resources["OverrideCheckNewContentType"])
            {
                overrideContentType = ContentPublishingType.IssueBased;
            }

            try
            {
                HttpService httpService = new HttpService(_errorLog, _contentRepository);
                string fileResponse = await httpService.DownloadFilePost(checkContentUrl, overrideContentType, _dbVersion, parentId);

                if (!fileResponse.Contains("Error:"))
                {
                    bool dataStored = await HandleRetrievedData(true, true);
                }
            }
            catch (Exception)
            {
            }

            _eventAggregator.GetEvent<ReloadCarouselContentEvent>().Publish(true);
            _eventAggregator.GetEvent<MenuResetEvent>().Publish(true);
        }

        #region Storing Data Base

        /// <summary>
        /// Runs the pack in the downloads sandbox through every storage step and returns only
        /// whether the SQL transaction succeeded. Image copying, image deletion and sandbox cleanup
        /// happen whatever that result is. An empty sqlCommandsFileName selects sync.json.
        /// </summary>
        private async Task<bool> HandleRetrievedData(bool deleteSandbox = true, bool extractZip = true, string sqlCommandsFileName = "", bool isUpdate = false)
        {
            bool zipExtracted = false;
            if (extractZip)
            {
                zipExtracted = await Task<bool>.Run(() =>
                {
                    return Compression.Extract(downloadsFolder, dataPackZipName, downloadsFolder);
                });
            }

            // Fails early only when extraction was requested and returned false. With extractZip
            // false, zipExtracted stays false but processing goes on.
            if (!zipExtracted == true && extractZip == true)
            {
                return false;
            }

            //copy new images for articles and advert
            await CopyNewImages(downloadsFolder);

            //delete Structure Nodes For Updating anything but Articles at this point if the list has been supplied (if it is an update call).
            List<Structure> structureNodesBacup = new List<Structure>();
            if (isUpdate)
            {
                structureNodesBacup = await DeleteStructureNodesForUpdatingIssuesAndReturnThemAsBackup(downloadsFolder, syncDBSQLClearIssuesToUpdate);
            }

            // Runs after the structure nodes are cleared, so the SQL in the pack can write fresh
            // Structure rows for the updated issues.
            bool dataStored = await ExecuteQSLCommandsTransaction(downloadsFolder, sqlCommandsFileName);
            if (!dataStored)
            {
                // The backed-up nodes are restored only for updates and only when the
                // SupportFlatPlan resource is true; otherwise a failed update leaves those nodes
                // deleted.
                if (isUpdate && (bool)Application.Current.Resources["SupportFlatPlan"])
                {
                    RevertStructureNodesForUpdatingIssues(structureNodesBacup);
                }
            }

            // Returns -1 when remimages.json is absent. Its result is not used here.
            await DeleteImages(downloadsFolder);

            // Cleanup exceptions are swallowed, so a leftover sandbox does not change the returned
            // result.
            if (deleteSandbox)
            {
                try
                {
                    await Cleanup(downloadsFolder);
                }
                catch (Exception)
                {
                }
            }

            return dataStored;
        }

        /// <summary>
        /// Writes each backed-up node back with INSERT OR REPLACE in one bulk transaction and
        /// returns false on any exception. An empty backup list sends an empty command list.
        /// </summary>
        private bool RevertStructureNodesForUpdatingIssues(List<Structure> structureNodesBackup)
        {
            try
            {
                List<string> restoreOldSQLCommands = new List<string>();

                foreach (Structure structure in structureNodesBackup)
                {
                    // Each value goes through EscapeSqlValue, which doubles single quotes so a
                    // quote inside an id stays within its SQL string literal.
                    string sqlCommand = "INSERT OR REPLACE INTO Structure ([Id], [ParentId], [NodeId], [TableName])\r\n" +
                                "                                VALUES('" + EscapeSqlValue(structure.Id) + "', '" + EscapeSqlValue(structure.ParentId) + "','" + EscapeSqlValue(structure.NodeId) + "', '" + EscapeSqlValue(structure.TableName) + "')";

                    restoreOldSQLCommands.Add(sqlCommand);
                }

                _contentRepository.StandaloneBulkTransaction(restoreOldSQLCommands);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the folder ids in issuesToUpdate.json, gathers the nested structure nodes of those
        /// folders that are IssueBased, deletes them, and returns them so they can be restored. The
        /// parameter has the same name as the field and is used in its place.
        /// </summary>
        private async Task<List<Structure>> DeleteStructureNodesForUpdatingIssuesAndReturnThemAsBackup(string updateSandboxPath, string syncDBSQLClearIssuesToUpdate)
        {
            try
            {
                // A blank name, a missing file or any exception all give an empty list, so a later
                // revert restores nothing.
                if (string.IsNullOrWhiteSpace(syncDBSQLClearIssuesToUpdate))
                {
                    return new List<Structure>();
                }

                bool fileExists = await FileManager.FileExists(updateSandboxPath, syncDBSQLClearIssuesToUpdate);

                if (!fileExists)
                {
                    return new List<Structure>();
                }

                string jsonFile = await FileManager.ReadTextFile(updateSandboxPath, syncDBSQLClearIssuesToUpdate);

                List<string> structureNodeFodersIdsToDelete = DecodeIssuesToUpdateList(jsonFile);
                List<Structure> allIssuesNestedStructureNodes = new List<Structure>();

                foreach (string issue in structureNodeFodersIdsToDelete)
                {
                    ContentPublishingType issuePublishingType = await _contentRepository.GetFolderPublishingType(issue);

                    // Folders with any other publishing type keep their structure nodes.
                    if (issuePublishingType == ContentPublishingType.IssueBased)
                    {
                        List<Structure> issueNestedStructureNodes = new List<Structure>();
                        _contentRepository.GetStructureNestedChildren(issue, ref issueNestedStructureNodes);
                        allIssuesNestedStructureNodes.AddRange(issueNestedStructureNodes);
                    }
                }

                // Each delete matches both Id and ParentId, so a node with the same Id under
                // another parent is kept.
                List<string> sqlCommands = BuildDeleteStructureNodesSQLCommands(allIssuesNestedStructureNodes);
                _contentRepository.StandaloneBulkTransaction(sqlCommands);

                return allIssuesNestedStructureNodes;
            }
            catch (Exception)
            {
                return new List<Structure>();
            }
        }

        /// <summary>
        /// Runs the image extraction on the thread pool and returns false on any exception;
        /// HandleRetrievedData does not check the result.
        /// </summary>
        private async Task<bool> CopyNewImages(string updateSandboxPath)
        {
            ImageHandler imageHandler = new ImageHandler();

            try
            {
                await Task.Run(async () =>
                {
                    await imageHandler.ExtractUpdateImagesInLocalFolder(updateSandboxPath);
                });

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                imageHandler = null;
            }
        }

        /// <summary>
        /// Deletes every image location listed in remimages.json and returns how many deletions
        /// reported success, or -1 when the list file is absent.
        /// </summary>
        private async Task<int> DeleteImages(string updateSandboxPath)
        {
            bool fileExists = await FileManager.FileExists(updateSandboxPath, removeImagesJsonFile);

            if (!fileExists)
            {
                return -1;
            }

            string jsonFile = await FileManager.ReadTextFile(updateSandboxPath, removeImagesJsonFile);
            List<string> imagesToDelete = DecodeImageList(jsonFile);

            int counter = 0;
            foreach (string imageLocation in imagesToDelete)
            {
                if (await ImageHandler.DeleteImage(imageLocation))
                {
                    counter++;
                }
            }

            return counter;
        }

        private async Task<bool> Cleanup(string updateSandboxPath)
        {
            return await FileManager.DeleteLocalPath(updateSandboxPath);
        }

        /// <summary>
        /// Runs the SQL commands one at a time and stops at the first one that fails; commands that
        /// already ran stay applied. Any exception, including a missing or unreadable file, gives
        /// false.
        /// </summary>
        private async Task<bool> ExecuteQSLCommands(string updateSandboxPath, string sqlCommandsFileName = "")
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sqlCommandsFileName))
                {
                    sqlCommandsFileName = syncDBSQLCommandsFile;
                }

                bool fileExists = await FileManager.FileExists(updateSandboxPath, sqlCommandsFileName);
                string jsonFile = await FileManager.ReadTextFile(updateSandboxPath, sqlCommandsFileName);
                List<string> sqlCommands = DecodeSQLCommands(jsonFile);

                foreach (string sqlCommand in sqlCommands)
                {
                    if (!await _contentRepository.ExecuteSQLCommandAsync(sqlCommand))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs all commands from the pack's JSON list in one bulk transaction. A missing file, bad
        /// JSON or a failed transaction each give false, and HandleRetrievedData reads false as
        /// "not stored".
        /// </summary>
        private async Task<bool> ExecuteQSLCommandsTransaction(string updateSandboxPath, string sqlCommandsFileName = "")
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sqlCommandsFileName))
                {
                    sqlCommandsFileName = syncDBSQLCommandsFile;
                }

                bool fileExists = await FileManager.FileExists(updateSandboxPath, sqlCommandsFileName);

                if (!fileExists)
                {
                    return false;
                }

                string jsonFile = await FileManager.ReadTextFile(updateSandboxPath, sqlCommandsFileName);
                List<string> sqlCommands = DecodeSQLCommands(jsonFile);

                try
                {
                    _contentRepository.StandaloneBulkTransaction(sqlCommands);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Storing Data Base 

        #region Deleting the Data Base

        /// <summary>
        /// Deletes every node under the folder, with article images, then the folder's direct child
        /// rows, and marks the folder as not downloaded. Exceptions are swallowed and the method
        /// always returns true, so a failure part-way leaves some rows deleted.
        /// </summary>
        public async Task<bool> DeleteMasterFolder(string folderId)
        {
            Application.Current.Properties["IsDeletingInProgress"] = true;

            try
            {
                List<Models.NodeBase> childNodes = new List<Models.NodeBase>();
                // Collects non-folder nodes at any depth, recursing through subfolders; the
                // folders' own rows are not in this list.
                await CollectChildNodes(folderId, childNodes);

                foreach (Models.NodeBase childNode in childNodes)
                {
                    // Only ArticleHtml nodes have image files and Image rows removed before their
                    // own row.
                    if (childNode.GetType() == typeof(Models.ArticleHtml))
                    {
                        await DeleteArticleImages(childNode.Id);
                    }

                    await DeleteNodeByTableAndId(childNode.GetType().Name, childNode.Id);
                    // The node's row is deleted from the table named after its model type, then
                    // the Structure row with the same Id.
                    await DeleteNodeByTableAndId("Structure", childNode.Id);
                }

                // Only the folder's direct children are removed by NodeId here; Structure rows of
                // deeper subfolders are not touched by this loop.
                var directChildrenStructureNodes = await _contentRepository.GetChildStructureNodesAsync(folderId);

                foreach (Structure childFolder in directChildrenStructureNodes)
                {
                    await DeleteNodeByTableAndId(childFolder.TableName, childFolder.NodeId);
                    await DeleteNodeByTableAndId("Structure", childFolder.NodeId);
                }

                // The id is quote-escaped before being placed in the SQL string.
                string updateSQLCommand = "UPDATE Folder SET IsDownloaded = 0 WHERE Id = '" + EscapeSqlValue(folderId) + "'";
                await _contentRepository.ExecuteSQLCommandAsync(updateSQLCommand);
            }
            catch (Exception)
            {
            }

            Application.Current.Properties["IsDeletingInProgress"] = false;

            return true;
            
        }

        /// <summary>
        /// The table name goes into the SQL unescaped, while the id is quote-escaped.
        /// </summary>
        private async Task DeleteNodeByTableAndId(string tableName, string id)
        {
            string sqlCommand = "DELETE FROM " + tableName + " WHERE Id = '" + EscapeSqlValue(id) + "'";

            await _contentRepository.ExecuteSQLCommandAsync(sqlCommand);
        }

        /// <summary>
        /// Deletes the local file of each image whose location does not contain "http", then
        /// removes every image's row, including remote ones.
        /// </summary>
        private async Task DeleteArticleImages(string aticleId)
        {
            List<Models.Structure.Image> articleImages = await _contentRepository.GetArticleImagesAsync(aticleId);

            foreach (Models.Structure.Image image in articleImages)
            {
                if (image.Location.Contains("http") == false)
                {
                    await ImageHandler.DeleteImage(image.Location);
                }

                await _contentRepository.DeleteImageAsync(image);
            }
        }

        /// <summary>
        /// Appends to childNodes every non-folder node below nodeId, depth first. The list is
        /// shared through the recursion, so articles from each subfolder follow those of folders
        /// visited earlier.
        /// </summary>
        private async Task CollectChildNodes(string nodeId, List<Models.NodeBase> childNodes)
        {
            var childStructureNodes = await _contentRepository.GetChildStructureNodesAsync(nodeId);

            if (childStructureNodes == null || childStructureNodes.Count == 0)
            {
                return;
            }

            List<Structure> sortedList = new List<Structure>();

            // Only the first child is checked: if it is not a folder the whole list is ordered by
            // NodePublishedDateTime, newest first; otherwise the stored order is kept.
            if (_contentRepository.IsFolder(childStructureNodes.FirstOrDefault().Id) == false)
            {
                //make sure all nested articles are ordered newest to oldest
                sortedList = childStructureNodes.OrderByDescending(x => x.NodePublishedDateTime).ToList();
            }
            else
            {
                sortedList = childStructureNodes;
            }

            foreach (Structure item in sortedList)
            {
                // Any TableName containing "Folder" counts as a folder and is recursed into rather
                // than instantiated.
                if (item.TableName.Contains("Folder"))
                {
                    await CollectChildNodes(item.NodeId, childNodes);
                }
                else
                {
                    // Builds the model type from namespace and table name, for example
                    // "BRINOFEN.Base.Models.ArticleHtml", and calls its constructor with the
                    // NodeId. A name that does not resolve gives a null type and an exception,
                    // which DeleteMasterFolder swallows.
                    Models.NodeBase childNode = (Models.NodeBase)Activator.CreateInstance(System.Type.GetType(_modelsNamespace + "." + item.TableName), item.NodeId);
                    childNodes.Add(childNode);
                }
            }
        }

        #endregion

        #region Helper Methods



        /// <summary>
        /// The event value is the folder's name, or null when the folder is not found; the user id
        /// comes from the repository.
        /// </summary>
        private void PushEvent(string folderId)
        {
            AnalyticsEvent eventToPush = new AnalyticsEvent();

            eventToPush.Key = "download_issue";
            eventToPush.Value = _contentRepository.GetFolder(folderId)?.Name;
            eventToPush.UserInfoKey = "user_authentication_id";
            eventToPush.UserInfoValue = _contentRepository.GetCurrentUserId();

            _analytics.PushEvent(eventToPush);
        }

        /// <summary>
        /// These three helpers expect the file to be a JSON array of strings, such as ["a","b"].
        /// Malformed JSON throws from Json.NET and the callers' catch blocks handle it.
        /// </summary>
        private List<string> DecodeSQLCommands(string jsonSQLCommandsFile)
        {
            return JsonConvert.DeserializeObject<List<string>>(jsonSQLCommandsFile);
        }

        private List<string> DecodeImageList(string jsonFileToDecode)
        {
            return JsonConvert.DeserializeObject<List<string>>(jsonFileToDecode);
        }

        private List<string> DecodeIssuesToUpdateList(string jsonFileToDecode)
        {
            return JsonConvert.DeserializeObject<List<string>>(jsonFileToDecode);
        }

        /// <summary>
        /// Doubles every single quote, so it's becomes it''s, for use inside SQL single-quoted
        /// literals. A null value gives null, which adds nothing when concatenated.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        #endregion Helper Methods

        #region Deleting the structure nodes

        /// <summary>
        /// Builds one DELETE per node, matching both Id and ParentId; an empty input gives an empty
        /// list.
        /// </summary>
        private List<string> BuildDeleteStructureNodesSQLCommands(List<Structure> nodesToDelete)
        {
            List<string> sqlCommands = new List<string>();

            foreach (Structure structureNode in nodesToDelete)
            {
                string sqlCommand = "DELETE FROM Structure WHERE Id = '" + EscapeSqlValue(structureNode.Id) + "' AND ParentId = '" + EscapeSqlValue(structureNode.ParentId) + "'";
                sqlCommands.Add(sqlCommand);
            }

            return sqlCommands;
        }

        #endregion
    }
}
