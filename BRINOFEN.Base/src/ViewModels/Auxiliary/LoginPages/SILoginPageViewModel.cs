/*
 * Completes login by turning the auth and status responses into a stored user record.
 * SaveNewUserData stops at an info page when the user id is empty or the status is not 1.
 * Otherwise it inserts or updates the local AppUser, writes the platform links from the first
 * feature into Settings, passes the second feature to the repository, reports analytics and goes
 * back. Any exception is posted to the error log and rethrown. The page also exposes email and
 * phone commands that hand a given address or number to the device.
 */
using System;
using System.Linq;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels.Auxiliary.LoginPages
{
    public class SILoginPageViewModel : BaseLoginPageViewModel
    {
        private readonly IAnalytics _analytics;

        public SILoginPageViewModel(INavigationService navigationService, Repository contentRepository,
        IEventAggregator eventAggregator, IAnalytics analytics,
        INetworkService networkService, IPageDialogService dialogService,
        IErrorLog errorLog) :
        base(navigationService, contentRepository, eventAggregator, analytics, networkService, dialogService, errorLog)
        {
            _analytics = analytics;
            // Both commands take their target as the command parameter, so the bound view supplies
            // the address or number.
            SendEmail = new DelegateCommand<string>(DoSendEmail);
            CallNumber = new DelegateCommand<string>(DoCallNumber);
        }

        public DelegateCommand<string> SendEmail { get; set; }
        public DelegateCommand<string> CallNumber { get; set; }

        /// <summary>
        /// An async void override, so callers cannot await it or observe its completion.
        /// </summary>
        public override async void SaveNewUserData(AuthResponse authResponse, UserStatusResponse userStatus)
        {
            try
            {
                //invalid user id
                if (string.IsNullOrEmpty(authResponse.UserId))
                {
                    var navigationParameters = new NavigationParameters
                {
                    { "key_message", "We could not verify the credentials you have input. Please, try again." },
                    { "key_title", "Invalid Credentials" }
                };

                    // Each optional action reads its flag, title and parameter from application
                    // resources. A missing key or a value of another type throws, and the catch
                    // below logs the error and rethrows it.
                    if ((bool)Application.Current.Resources["HasPrimaryAction"])
                    {
                        navigationParameters.Add("HasPrimaryAction", true);
                        navigationParameters.Add("PrimaryActionTitle", (string)Application.Current.Resources["PrimaryActionTitle"]);
                        navigationParameters.Add("PrimaryActionParameter", (string)Application.Current.Resources["PrimaryActionParameter"]);
                    }

                    if ((bool)Application.Current.Resources["HasSecondaryAction"])
                    {
                        navigationParameters.Add("HasSecondaryAction", true);
                        navigationParameters.Add("SecondaryActionTitle", (string)Application.Current.Resources["SecondaryActionTitle"]);
                        navigationParameters.Add("SecondaryActionParameter", (string)Application.Current.Resources["SecondaryActionParameter"]);
                    }

                    PushEvent(false);
                    await _navigationService.NavigateAsync("GenericInfoPage", navigationParameters);
                    return;
                }

                //no active membership
                if (authResponse.Status != 1)
                {
                    var navigationParameters = new NavigationParameters
                {
                    { "key_message", "We can't find an active subscription for these login details. Please contact: " },
                    { "key_title", "Invalid subscription" },
                    { "HasPrimaryAction", true },
                    { "PrimaryActionTitle", "info@organization.example" },
                    { "PrimaryActionParameter", "info@organization.example" },

                };
                    PushEvent(false);
                    await _navigationService.NavigateAsync("GenericInfoPage", navigationParameters);
                    return;
                }

                // Status is 1 from here on, so IsAuthorized is set true for both new and existing
                // users.
                var dbUser = _contentRepository.GetUserForUserId(authResponse.UserId);
                if (dbUser == null)
                {
                    // A new user gets an empty email and membership id, and LoginType is taken
                    // from the response. Permissions are joined with underscores, so
                    // ["read","write"] becomes "read_write".
                    var user = new AppUser
                    {
                        Id = authResponse.UserId,
                        UserToken = authResponse.UserToken,
                        IsAuthorized = authResponse.Status == 1,
                        IsCurrentUser = true,
                        LastAuth = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                        UserEmail = string.Empty,
                        ValmemexMembershipId = string.Empty,
                        LoginType = authResponse.LoginType,
                        PermissionList = string.Join("_", userStatus.Permissions)
                    };

                    // Both branches set CPDYear to the previous UTC year and ActiveCPDYear to the
                    // current one, each as a string.
                    if (DateTime.UtcNow.Year == 2020)
                    {
                        user.CPDYear = (DateTime.UtcNow.Year - 1).ToString();
                        user.ActiveCPDYear = DateTime.UtcNow.Year.ToString();
                    }
                    else
                    {
                        user.CPDYear = (DateTime.UtcNow.Year - 1).ToString();
                        user.ActiveCPDYear = DateTime.UtcNow.Year.ToString();
                    }

                    _contentRepository.InsertUserInfo(user);

                    PushUserProperty(user.Id, user.LoginType);
                }
                else
                {
                    // An existing user keeps the stored email, membership id and LoginType. Only
                    // the token, authorisation, current-user flag, login time, permissions and CPD
                    // years are replaced.
                    dbUser.UserToken = authResponse.UserToken;
                    dbUser.IsAuthorized = authResponse.Status == 1;
                    dbUser.IsCurrentUser = true;
                    dbUser.LastAuth = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                    dbUser.PermissionList = string.Join("_", userStatus.Permissions);
                    if (DateTime.UtcNow.Year == 2020)
                    {
                        dbUser.CPDYear = (DateTime.UtcNow.Year - 1).ToString();
                        dbUser.ActiveCPDYear = DateTime.UtcNow.Year.ToString();
                    }
                    else
                    {
                        dbUser.CPDYear = (DateTime.UtcNow.Year - 1).ToString();
                        dbUser.ActiveCPDYear = DateTime.UtcNow.Year.ToString();
                    }

                    _contentRepository.UpdateUserInfo(dbUser);

                    // Analytics get the LoginType stored on the record, not the one in this
                    // response.
                    PushUserProperty(dbUser.Id, dbUser.LoginType);
                }

                // Only Features[0] is read there; a null or empty list leaves Settings untouched.
                StoreSSOLinks(userStatus.Features);

                // The second feature, when present, goes to UpdateUserPermissionListAsync through
                // a method that is not awaited, so the back navigation below can run before that
                // write completes.
                if (userStatus.Features != null && userStatus.Features.Count > 1)
                {
                    StoreMembershipCardData(authResponse.UserId, userStatus.Features[1]);
                }

                PushEvent(true);
                await _navigationService.GoBackAsync();
            }
            catch (Exception e)
            {
                await _errorLog.PostErrorMessage(_contentRepository, e.Message, e.StackTrace);
                // The error is logged first, so it is recorded even though the exception then goes
                // on to the caller.
                throw e;
            }
        }

        private async void StoreMembershipCardData(string userId, string memberCardJson)
        {
            // Declared async void, so SaveNewUserData has no task to await.
            await _contentRepository.UpdateUserPermissionListAsync(userId, memberCardJson);
        }

        /// <summary>
        /// The first feature must be JSON with the keys "brivolin", "pdp", "pld" and
        /// "hl". Each key's row is deleted and then inserted again, so every login overwrites all
        /// four links.
        /// </summary>
        private void StoreSSOLinks(System.Collections.Generic.List<string> features)
        {
            if (features == null || features.Count == 0)
            {
                return; //No platform url found
            }

            var platformsJson = features.FirstOrDefault();

            // features[0] must deserialise to Platforms; any key missing from the JSON leaves its
            // property null.
            var platformsObj = JsonConvert.DeserializeObject<Platforms>(platformsJson);


            //brivolin
            var deleteStatement = @"DELETE FROM Settings WHERE [Key] ='" + (string)Application.Current.Resources["brivolinPlatformKey"] + "'";
            _contentRepository.ExecuteSQLCommand(deleteStatement);

            // Doubling single quotes keeps the value inside its SQL string literal, so a'b becomes
            // a''b. A null link concatenates as an empty string, so its row is stored with an
            // empty value.
            var query = @"INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('" + (string)Application.Current.Resources["brivolinPlatformKey"] + "', '" + platformsObj.brivolin?.Replace("'", "''") + "')";
            _contentRepository.ExecuteSQLCommand(query);


            //PDP
            deleteStatement = @"DELETE FROM Settings WHERE [Key] ='" + (string)Application.Current.Resources["pdpPlatformKey"] + "'";
            _contentRepository.ExecuteSQLCommand(deleteStatement);

            query = @"INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('" + (string)Application.Current.Resources["pdpPlatformKey"] + "', '" + platformsObj.pdp?.Replace("'", "''") + "')";
            _contentRepository.ExecuteSQLCommand(query);


            //PLD
            deleteStatement = @"DELETE FROM Settings WHERE [Key] ='" + (string)Application.Current.Resources["pldPlatformKey"] + "'";
            _contentRepository.ExecuteSQLCommand(deleteStatement);

            query = @"INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('" + (string)Application.Current.Resources["pldPlatformKey"] + "', '" + platformsObj.pld?.Replace("'", "''") + "')";
            _contentRepository.ExecuteSQLCommand(query);


            //HL
            deleteStatement = @"DELETE FROM Settings WHERE [Key] ='" + (string)Application.Current.Resources["hlPlatformKey"] + "'";
            _contentRepository.ExecuteSQLCommand(deleteStatement);

            query = @"INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('" + (string)Application.Current.Resources["hlPlatformKey"] + "', '" + platformsObj.hl?.Replace("'", "''") + "')";
            _contentRepository.ExecuteSQLCommand(query);
        }

        private void DoSendEmail(string email)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the "mailto:" prefix is stripped and the bare address goes to the
                // platform email service with two empty strings. Elsewhere the full mailto URI is
                // opened, so the parameter has to carry that scheme.
                DependencyService.Get<IEmailService>().SendEmail(string.Empty, string.Empty, new[] { email.Replace("mailto:", "") });
            }
            else
            {
                Device.OpenUri(new Uri(email));
            }
        }

        private void DoCallNumber(string phoneNumber)
        {
            // A number such as "0123" becomes "tel:0123" and is handed to the device to open.
            Device.OpenUri(new Uri($"tel:{phoneNumber}"));
        }

        private void PushUserProperty(string userId, string userType)
        {
            var analyticsEvent = new AnalyticsEvent();
            analyticsEvent.Key = "user_authentication_id";
            analyticsEvent.Value = userId;
            // One event object is reused: after this first SetUserProperty call its Key and Value
            // are overwritten, so the two properties are sent one after the other.
            _analytics.SetUserProperty(analyticsEvent);


            analyticsEvent.Key = "user_type";
            analyticsEvent.Value = userType;
            _analytics.SetUserProperty(analyticsEvent);
        }
    }

    /// <summary>
    /// Shape of the platform-links JSON. "brivolin" is not a valid C# identifier, so that
    /// property is mapped explicitly.
    /// </summary>
    public class Platforms
    {
        [JsonProperty(PropertyName = "brivolin")]
        public string brivolin { get; set; }
        public string pdp { get; set; }
        public string pld { get; set; }
        public string hl { get; set; }
    }

    public class MembershipCardData
    {
        public string FullName { get; set; }
        public string PostNoms { get; set; }
        public string Urn { get; set; }
        public string MembershipGrade { get; set; }
        public string ExpiryDate { get; set; }
    }
}
