/*
 * Specialises the user-data manager for member logins. New records from a "member" user get
 * temporary negative ids, below any already held by unsynced new records. Downloads also send the
 * previous user id and replace all of the user's local records with the server's copy. A one-time
 * forced download on first start also clears local content when the server returns nothing.
 * Uploads are built by this class's own GetUserContentData, which sends Id "-1" and leaves out the
 * CPD years.
 */
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.User;
using BRINOFEN.Base.Models.Profile;

namespace BRINOFEN.Base.Services.UserData
{
    public class VALMEMEXUserDataManager : BaseUserDataManager
    {
        public VALMEMEXUserDataManager(Repository contentRepository, IEventAggregator eventAggregator, IErrorLog errorLog)
            : base(contentRepository, eventAggregator, errorLog)
        {
            // Rebuilds the three user-data URLs from the current domain setting; the base
            // constructor has already run BuildUrls.
            _compareUserContentVersionsUrl = GetUserDataDomain() + "/api/services/CpdService/CompareUserDataVersion";
            _getUserContentFromServer = GetUserDataDomain() + "/api/services/CpdService/GetUserData/";
            _pushUserContentToServer = GetUserDataDomain() + "/api/services/CpdService/SaveUserData";

        }



        /// <summary>
        /// Async void override: callers cannot await it, and the save happens after the id lookup
        /// completes. The login type is compared case-insensitively with "member". Records that
        /// already have an Id, and non-member users, are saved unchanged.
        /// </summary>
        public async override void SaveUserContent(UserContent userContent)
        {
            var user = _contentRepository.GetCurrentUser();

            if (userContent.Id == null && user.LoginType.ToLower() == "member")
            {
                
                    int newId = await GetNextNegaiveIdForNewRecord(userContent.UserId);
                    userContent.Id = newId.ToString();
             }

            _contentRepository.SaveUserContent(userContent);

            return;
            
        }

        /// <summary>
        /// Returns one below the smallest numeric id among the user's unsynced new records. For
        /// example, ids "-1" and "-3" give -4. With no records it returns -1. When every record's
        /// id is non-numeric, Min finds an empty sequence and throws, and -100 is returned.
        /// </summary>
        private async Task<int> GetNextNegaiveIdForNewRecord(string userId)
        {
            List<UserContent> allContentForUser = await _contentRepository.GetAllUnsyncedNewUserContnetRecords(userId);

            if (allContentForUser == null || allContentForUser.Count == 0)
            {
                return  -1;
            }

            try
            {
                // IsNumericId filters first, so int.Parse here never sees text that TryParse
                // rejected.
                return allContentForUser.Where(x => IsNumericId(x.Id)).Select(x => int.Parse(x.Id)).Min() - 1;
            }
            catch (Exception)
            {
                return -100;
            }
           
        }

        private bool IsNumericId(string id)
        {
            int result;
            return int.TryParse(id, out result);

        }

        public override void MarkDeletedUserContent(string userContentId)
        {
            _contentRepository.MarkDeletedUserContent(userContentId);
        }

        /// <summary>
        /// Same flow as the base method, but it reads the user synchronously. It also builds the
        /// request with this class's private GetUserContentData, which hides the base version.
        /// </summary>
        public async override Task<string> UpploadUserContentToServer()
        {
            bool isConnected = NetworkService.CheckNetworkStatus();
            if (!isConnected)
            {
                return "Error: No internet connection";
            }

            var userContentModel = await GetUserContentData();
            var user = _contentRepository.GetCurrentUser();

            var httpService = new HttpService(_errorLog, _contentRepository);
            return await httpService.SendUserDataModelToServer(_pushUserContentToServer, user.LoginType, JsonConvert.SerializeObject(userContentModel));
        }


        public async override Task GetUserContentFromServer(bool isCalledFromForceCPDDataDownload = false)
        {
            bool isConnected = NetworkService.CheckNetworkStatus();
            if (!isConnected)
            {
                return;
            }

            string userId = _contentRepository.GetCurrentUserId();
            // The previous user id is sent as DeprecatedUserId alongside the current one.
            var oldUserId = _contentRepository.GetPreviousUserId();

            if (userId == null)
            {
                return;
            }

            var userInfo = new UserInfoRequestModel();
            userInfo.AppId = (string)Application.Current.Resources["RootParentId"];
            userInfo.UserId = userId;
            userInfo.DeprecatedUserId = oldUserId ;

            var loginModelJSON = JsonConvert.SerializeObject(userInfo);

            var httpService = new HttpService(_errorLog, _contentRepository);
            var userContentJson = await httpService.GetUserDataModelFromServer(_getUserContentFromServer, loginModelJSON);

            // A blank reply deletes the local content only on the forced first-run download.
            // Otherwise local records are kept.
            if (string.IsNullOrWhiteSpace(userContentJson))
            {
                if (isCalledFromForceCPDDataDownload)
                {
                    CleanupAllCurrentUserContent();
                }
            }
            else
            {
                StoreUserContent(userContentJson);
            }
        }

        /// <summary>
        /// Runs at most once per stored flag. The flag is set whenever the awaited call returns,
        /// including when it returned early for lack of network or user.
        /// </summary>
        public async Task ForceCPDDataDownloadOnInitialRun()
        {
            if (!_contentRepository.HasForcedUserContentDownloadOnInitialStart())
            {
                await GetUserContentFromServer(true);
                _contentRepository.SetHasForcedUserContentDownloadOnInitialStart(true);
            }
        }


        /// <summary>
        /// Deletes every local content record stored under the current user id.
        /// </summary>
        public void CleanupAllCurrentUserContent()
        {
            var currentUserId = _contentRepository.GetCurrentUserId();

            List<UserContent> allContent = _contentRepository.GetUserContentForUserId(currentUserId);
            _contentRepository.DeleteAllUserContent(allContent);
        }



    /// <summary>
    /// Replaces the user's local records with the server's: they are deleted once the reply has
    /// parsed, so a reply that does not parse leaves them.
    /// </summary>
    protected override async void StoreUserContent(string userContentresult)
        {
            if (string.IsNullOrWhiteSpace(userContentresult) || userContentresult.StartsWith("Error:"))
            {
                return;
            }

            try
            {
                TimeStampedUserContent stampAndUserContent = JsonConvert.DeserializeObject<TimeStampedUserContent>(userContentresult);
                CleanupAllCurrentUserContent();

                var currentUserId  = _contentRepository.GetCurrentUserId();

                foreach (var uc in stampAndUserContent.UserContentData)
                {
                    // A user id longer than 80 characters is replaced with the current user's id
                    // before saving.
                    if(uc.UserId.Length > 80)
                    {
                        uc.UserId = currentUserId;
                    }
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

                // Unlike the base method, the CPD years are not copied, and the VALMEMEX user id
                // is.
                if (stampAndUserContent.UserInformation != null)
                {
                    var user = await _contentRepository.GetCurrentUserAsync();
                    user.Name = stampAndUserContent.UserInformation.Name;
                    user.ValmemexMembershipId = stampAndUserContent.UserInformation.VALMEMEXMembershipNumber;
                    user.GphcNumber = stampAndUserContent.UserInformation.GPhCRegistrationNumber;
                    user.PracticeArea = stampAndUserContent.UserInformation.AreaOfPractice;
                    user.RegisteredDateTime = stampAndUserContent.UserInformation.DateOfRegistration.GetValueOrDefault();
                    user.Location = stampAndUserContent.UserInformation.Location;
                    user.UserEmail = stampAndUserContent.UserInformation.Email;
                    user.VALMEMEXUserId = stampAndUserContent.UserInformation.VALMEMEXUserId;
                    _contentRepository.SaveUserInfo(user);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Assumes a signed-in user: there is no null check before user.Id is read.
        /// </summary>
        private async Task<UserContentDataRequestModel> GetUserContentData()
        {
            var user = await _contentRepository.GetCurrentUserAsync();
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
                VALMEMEXUserId = user.VALMEMEXUserId
            };
           

            var userContentList = new List<UserContentModel>();

            // Each stored Id must parse as an int, so temporary negative ids from
            // GetNextNegaiveIdForNewRecord are sent as they are.
            foreach (var uc in userContentForUser)
            {
                var userContentModel = new UserContentModel()
                {
                    Id = int.Parse(uc.Id),
                    Deleted = uc.Deleted,
                    ArticleId = string.IsNullOrWhiteSpace(uc.ArticleId) ? Guid.Empty : Guid.Parse(uc.ArticleId),
                    CpdGuid = string.IsNullOrWhiteSpace(uc.CpdGuid) ? Guid.Empty : Guid.Parse(uc.CpdGuid),
                    Content = uc.Content,
                    UserId = uc.UserId,
                    Name = uc.Name,
                    UpdateDate = DateTime.Parse(uc.UpdateDate),
                    ContentType = uc.ContentType
                };
                userContentList.Add(userContentModel);
            }

            // The request carries Id "-1", and its UserInfo has no CPD year fields set.
            var userContentRequestModel = new UserContentDataRequestModel()
            {
                Id = "-1",
                AppId = (string)Application.Current.Resources["RootParentId"],
                AppVersion = _contentRepository.GetCurrentDBVersion(),
                ClientTimeStamp = _contentRepository.GetUserContentTimeStampForUserId(user.Id),
                Email = user.UserEmail,
                UserId = user.Id,
                UserContent = userContentList,
                UserInfo = userInfo
            };

            return userContentRequestModel;
        }
    }
}
