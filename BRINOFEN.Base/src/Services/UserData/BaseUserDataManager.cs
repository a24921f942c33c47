/*
 * Synchronises the signed-in user's locally stored content records and profile with a remote
 * user-data service. The three-argument constructor builds the endpoint URLs from stored settings
 * and subscribes to the force-upload event; the one-argument constructor only keeps the
 * repository. SyncUserData asks CheckLocalUserDataState whether the local copy is older or newer,
 * then starts a download (GetUserContentFromServer then StoreUserContent) or an upload
 * (UpploadUserContentToServer, built from GetUserContentData). Downloaded records have their ids,
 * guids and dates converted to strings for the repository, and uploads parse those strings back,
 * so the two formats must stay compatible.
 */
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.User;
using BRINOFEN.Base.Models.Structure;
using BRINOFEN.Base.Models.Profile;

namespace BRINOFEN.Base.Services.UserData
{
    public class BaseUserDataManager
    {
        protected readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;

        protected readonly IErrorLog _errorLog;
        /// <summary>
        /// Settings key read by BuildUrls for the export domain.
        /// </summary>
        private string dataDomainKey = "CDNUrl";
        /// <summary>
        /// Settings key read by GetUserDataDomain for the compare, download and upload endpoints.
        /// </summary>
        private string userDataDomainKey = "UserDataUrl";

        /// <summary>
        /// Endpoint URLs set by BuildUrls; they are protected so a derived manager can rebuild
        /// them.
        /// </summary>
        protected string _compareUserContentVersionsUrl;
        protected string _getUserContentFromServer;
        protected string _pushUserContentToServer;
        private string _exportSummaryUrl;

        /// <summary>
        /// Keeps only the repository: no URLs are built and no event subscription is made.
        /// </summary>
        public BaseUserDataManager(Repository contentRepository)
        {
            _contentRepository = contentRepository;
            return;
        }

        public BaseUserDataManager(Repository contentRepository, IEventAggregator eventAggregator, IErrorLog errorLog)
        {
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _errorLog = errorLog;
            // URLs are built before the subscription, so a force-upload event can only arrive once
            // the upload URL exists.
            BuildUrls();
            SubscribeEvents();
        }

        private void BuildUrls()
        {
            // The export URL follows the stored CDN domain setting; the compare, download and
            // upload URLs follow the stored user-data domain setting.
            Settings settings = _contentRepository.GetSettingsForKey(dataDomainKey);
            string domain = string.Empty;
            if (settings == null || string.IsNullOrWhiteSpace(settings.Value))
            {
                // Default CDN domain used when the setting is missing or blank.
                domain = "https://cdn.learningcontent.example";
            }
            else
            {
                domain = settings.Value;
            }
            _exportSummaryUrl = domain + "/editor/ExportUserContent/Post";

            // Each call reads the user-data domain setting from the repository again.
            _compareUserContentVersionsUrl = GetUserDataDomain() + "/api/services/CpdService/CompareUserDataVersion";
            _getUserContentFromServer = GetUserDataDomain() + "/api/services/CpdService/GetUserData/";
            _pushUserContentToServer = GetUserDataDomain() + "/api/services/CpdService/SaveUserData";
        }

        protected string GetUserDataDomain()
        {
            Settings settings = _contentRepository.GetSettingsForKey(userDataDomainKey);
            // Falls back to the default domain when the setting is missing or blank.
            return settings == null || string.IsNullOrWhiteSpace(settings.Value) ? "https://cms.learningcontent.example" : settings.Value;
        }


        private void SubscribeEvents()
        {
            // Any publication of this event starts an upload through DoUpploadUserContentToServer.
            _eventAggregator.GetEvent<UserContentChangedForceUpdateToServerEvent>().Subscribe(DoUpploadUserContentToServer);
        }

        public async Task SyncUserData()
        {
            // ContainsKey is checked first because indexing Application.Properties with an absent
            // key throws. Sync is skipped only while the flag is present and true.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("IsDataMigrationInProgress") && (bool)Xamarin.Forms.Application.Current.Properties["IsDataMigrationInProgress"])
                return;

            var localUserDataState = await CheckLocalUserDataState();
            if (localUserDataState == LocalUserDataState.UserNotLoggedIn || localUserDataState == LocalUserDataState.NoData)
                return;

            // Older starts a download and Newer starts an upload. Any other state does nothing.
            // Neither call is awaited here, so this method completes before the transfer does.
            if (localUserDataState == LocalUserDataState.Older)
            {
                GetUserContentFromServer();
            }
            else if (localUserDataState == LocalUserDataState.Newer)
            {
                UpploadUserContentToServer();
            }
        }


        /// <summary>
        /// Decides the sync direction in this order: no user gives UserNotLoggedIn; no local
        /// timestamp gives Older, which forces a download; no network gives UpToDate, so nothing is
        /// sent. Otherwise the server compares the timestamps. This method never produces NoData
        /// itself; it can only come from the server's number.
        /// </summary>
        public async Task<LocalUserDataState> CheckLocalUserDataState()
        {
            var userId = _contentRepository.GetCurrentUserId();
            if (string.IsNullOrWhiteSpace(userId))
            {
                return LocalUserDataState.UserNotLoggedIn;
            }

            var localTimeStamp = _contentRepository.GetUserContentTimeStampForUserId(userId);

            if (string.IsNullOrWhiteSpace(localTimeStamp))
            {
                return LocalUserDataState.Older;
            }

            bool isConnected = NetworkService.CheckNetworkStatus();
            if (!isConnected)
            {
                return LocalUserDataState.UpToDate;
            }

            var httpService = new HttpService(_errorLog, _contentRepository);
            var userDataState = await httpService.GetUserDataState(_compareUserContentVersionsUrl, userId, localTimeStamp);

            int intState;
            // The server's reply is cast straight to the enum, so its numbers must match
            // LocalUserDataState. A non-numeric reply (for example an "Error:" string) counts as
            // UpToDate.
            if (int.TryParse(userDataState, out intState))
            {
                return (LocalUserDataState)intState;
            }

            return LocalUserDataState.UpToDate;
        }


        /// <summary>
        /// Posts the app id (the "RootParentId" application resource) and the current user id as
        /// JSON. A non-blank reply is handed to StoreUserContent. The parameter is only acted on by
        /// overrides.
        /// </summary>
        public virtual async Task GetUserContentFromServer(bool isCalledFromForceCPDDataDownload = false)
        {
            bool isConnected = NetworkService.CheckNetworkStatus();
            if (!isConnected)
            {
                return;
            }
            string userId = _contentRepository.GetCurrentUserId();

            var userInfo = new UserInfoRequestModel();
            userInfo.AppId = (string)Application.Current.Resources["RootParentId"];
            userInfo.UserId = userId;

            var loginModelJSON = JsonConvert.SerializeObject(userInfo);

            var httpService = new HttpService(_errorLog, _contentRepository);
            var userContentJson = await httpService.GetUserDataModelFromServer(_getUserContentFromServer, loginModelJSON);

            if (!string.IsNullOrWhiteSpace(userContentJson))
            {           
                StoreUserContent(userContentJson);       
            }
        }

        /// <summary>
        /// Saves each downloaded record through the repository and copies the profile fields onto
        /// the current user. The reply is not awaited by callers because the method is async void.
        /// Any exception, including one raised partway through the loop, is swallowed, so records
        /// saved before the failure remain.
        /// </summary>
        protected virtual async void StoreUserContent(string userContentresult)
        {
            // The server reply is a plain string; HttpService answers a failed request with
            // "Error: ...", which is ignored.
            if (string.IsNullOrWhiteSpace(userContentresult) || userContentresult.StartsWith("Error:"))
            {
                return;
            }

            try
            {
                TimeStampedUserContent stampAndUserContent = JsonConvert.DeserializeObject<TimeStampedUserContent>(userContentresult);
                var currentUserId = _contentRepository.GetCurrentUserId();
                foreach (var uc in stampAndUserContent.UserContentData)
                {
                    // UpdateDate is written with seven fractional-second digits so that
                    // DateTime.Parse in GetUserContentData can read it back. Content is
                    // re-serialised to a JSON string for storage.
                    var userContent = new UserContent()
                    {
                        Id = uc.Id.ToString(),
                        ArticleId = uc.ArticleId.ToString(),
                        CpdGuid = uc.CpdGuid.ToString(),
                        Name = uc.Name,
                        Deleted = uc.Deleted,
                        UserId = uc.UserId,
                        UpdateDate = uc.UpdateDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                        ContentType = uc.ContentType,
                        Content = JsonConvert.SerializeObject(uc.Content)
                    };
                    _contentRepository.SaveUserContent(userContent);
                }

                if (stampAndUserContent.UserInformation != null)
                {
                    var user = await _contentRepository.GetCurrentUserAsync();
                    user.Name = stampAndUserContent.UserInformation.Name;
                    user.ValmemexMembershipId = stampAndUserContent.UserInformation.VALMEMEXMembershipNumber;
                    user.GphcNumber = stampAndUserContent.UserInformation.GPhCRegistrationNumber;
                    user.PracticeArea = stampAndUserContent.UserInformation.AreaOfPractice;
                    // A missing registration date becomes DateTime's default value.
                    user.RegisteredDateTime = stampAndUserContent.UserInformation.DateOfRegistration.GetValueOrDefault();
                    user.Location = stampAndUserContent.UserInformation.Location;
                    user.UserEmail = stampAndUserContent.UserInformation.Email;
                    // CPD years are only overwritten when the server sends a value; null keeps the
                    // local year.
                    user.CPDYear = stampAndUserContent.UserInformation.CPDYear == null ? user.CPDYear : stampAndUserContent.UserInformation.CPDYear;
                    user.ActiveCPDYear = stampAndUserContent.UserInformation.ActiveCPDYear == null ? user.ActiveCPDYear : stampAndUserContent.UserInformation.ActiveCPDYear;
                    _contentRepository.SaveUserInfo(user);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns the server's reply as a string. The offline message uses the same "Error:"
        /// prefix that StoreUserContent ignores.
        /// </summary>
        public virtual async Task<string> UpploadUserContentToServer()
        {
            bool isConnected = NetworkService.CheckNetworkStatus();
            if (!isConnected)
            {
                return "Error: No internet connection";
            }
            var userContentModel = await GetUserContentData();
            var user = await _contentRepository.GetCurrentUserAsync();
            var httpService = new HttpService(_errorLog, _contentRepository);
            return await httpService.SendUserDataModelToServer(_pushUserContentToServer, user.LoginType, JsonConvert.SerializeObject(userContentModel));
        }

        /// <summary>
        /// Returns null when no user is signed in. Otherwise it packs the user's profile and every
        /// stored record into one request.
        /// </summary>
        public async Task<UserContentDataRequestModel> GetUserContentData()
        {
            var user = await _contentRepository.GetCurrentUserAsync();
            if (user == null)
            {
                return null;
            }
            var userContentForUser = _contentRepository.GetUserContentForUserId(user.Id);

            var userInfo = new UserInformation()
            {
                Name = user.Name,
                VALMEMEXMembershipNumber = user.ValmemexMembershipId,
                GPhCRegistrationNumber = user.GphcNumber,
                AreaOfPractice = user.PracticeArea,
                DateOfRegistration = user.RegisteredDateTime,
                Location = user.Location,
                Email = user.UserEmail,
                VALMEMEXUserId = user.VALMEMEXUserId,
                CPDYear = user.CPDYear,
                ActiveCPDYear = user.ActiveCPDYear
            };           

            var userContentList = new List<UserContentModel>();

            // Each stored Id must parse as an int and each UpdateDate as a DateTime, or the loop
            // throws. Blank article or CPD guids become Guid.Empty.
            foreach (var uc in userContentForUser)
            {
                var userContentModel = new UserContentModel()
                {
                    Id = int.Parse(uc.Id),
                    ArticleId = string.IsNullOrWhiteSpace(uc.ArticleId) ? Guid.Empty : Guid.Parse(uc.ArticleId),
                    CpdGuid = string.IsNullOrWhiteSpace(uc.CpdGuid) ? Guid.Empty : Guid.Parse(uc.CpdGuid),
                    Content = uc.Content,
                    UserId = uc.UserId,
                    Name = uc.Name,
                    UpdateDate = DateTime.Parse(uc.UpdateDate),
                    ContentType = uc.ContentType,
                    Deleted = uc.Deleted
                };
                userContentList.Add(userContentModel);
            }

            var userContentRequestModel = new UserContentDataRequestModel()
            {
                AppId = (string)Application.Current.Resources["RootParentId"],
                AppVersion = _contentRepository.GetCurrentDBVersion(),
                ClientTimeStamp = _contentRepository.GetUserContentTimeStampForUserId(user.Id) ,
                Email = user.UserEmail,
                UserId = user.Id,
                UserContent = userContentList,
                UserInfo = userInfo
            };
            return userContentRequestModel;
        }

        /// <summary>
        /// Virtual so a derived manager can change how deletions are marked.
        /// </summary>
        public virtual void MarkDeletedUserContent(string userContentId)
        {
            _contentRepository.MarkDeletedUserContent(userContentId);
        }

        /// <summary>
        /// Virtual so a derived manager can assign ids before saving.
        /// </summary>
        public virtual void SaveUserContent(UserContent userContent)
        {
            _contentRepository.SaveUserContent(userContent);
        }

        /// <summary>
        /// Posts the given object to the export URL built from the CDN domain setting and returns
        /// the reply string.
        /// </summary>
        public async Task<string> ExportUserContent(object json)
        {
            var httpService = new HttpService(_errorLog, _contentRepository);
            return await httpService.SendUserReport(_exportSummaryUrl, json);
        }

        /// <summary>
        /// Event handler: it starts the upload without awaiting it, and the reply string is
        /// discarded.
        /// </summary>
        private void DoUpploadUserContentToServer()
        {
            UpploadUserContentToServer();
            return;
        }

    }

}
