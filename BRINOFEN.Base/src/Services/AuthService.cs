using System;
using System.Linq;
using System.Threading.Tasks;
using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Services.Interfaces;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BRINOFEN.Base.Services
{
    /// <summary>
    /// Logs members in and checks their status against the auth server (resources AUTH_URL and
    /// AUTH_USER_STATUS_URL), and decides from the stored current user whether a node may be opened.
    /// </summary>
    public class AuthService : IAuthorizableContent
    {
        private readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;

        public AuthService(Repository contentRepository, IEventAggregator eventAggregator, INavigationService navigationService, IPageDialogService dialogService, IErrorLog errorLog)
        {
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _errorLog = errorLog;
        }

        /// <summary>
        /// Without navigation and dialogs this serves the server calls only, not HandleUserAuthorizationAsync.
        /// </summary>
        public AuthService(Repository contentRepository, IEventAggregator eventAggregator, IErrorLog errorLog)
            : this(contentRepository, eventAggregator, null, null, errorLog)
        {
        }

        /// <summary>
        /// Null when the server refuses the call or cannot be reached. The caller stores the user.
        /// </summary>
        public async Task<AuthResponse> AuthenticateAndAuthorizeUser(string credentialOne, string credentialTwo)
        {
            var authRequest = new AuthRequest { CredentialOne = credentialOne, CredentialTwo = credentialTwo };
            var httpService = new HttpService(_errorLog, _contentRepository);
            return await httpService.AuthUser((string)Application.Current.Resources["AUTH_URL"], JsonConvert.SerializeObject(authRequest));
        }

        public async Task<UserStatusResponse> CheckUserStatus(string userId, string userToken)
        {
            var statusRequest = new UserStatusRequest { UserId = userId, UserToken = userToken };
            var httpService = new HttpService(_errorLog, _contentRepository);
            return await httpService.CheckUserStatus((string)Application.Current.Resources["AUTH_USER_STATUS_URL"], JsonConvert.SerializeObject(statusRequest));
        }

        /// <summary>
        /// A current user whose login is still authorized; one whose status came back "Invalid"
        /// has to log in again.
        /// </summary>
        public async Task<bool> IsUserAuthenticatedToViewContent(string nodeId)
        {
            return await _contentRepository.GetIsAuthorizedCurrentUserAsync() != null;
        }

        /// <summary>
        /// An authorized current user may open a node. Where the app supports permission-list
        /// authorization (SupportPermissionListBasedAuthorization), a node's permission name must
        /// also be in the user's permission list ("_"-joined).
        /// </summary>
        public async Task<bool> IsUserAuthorizedToViewContent(string nodeId)
        {
            var user = await _contentRepository.GetIsAuthorizedCurrentUserAsync();
            if (user == null)
            {
                return false;
            }
            if (!(bool)Application.Current.Resources["SupportPermissionListBasedAuthorization"])
            {
                return true;
            }
            // A node that is not configured itself takes the permission of its parent folder.
            string permissionName = GetPermissionName(nodeId) ?? GetPermissionName(await _contentRepository.GetParentFolderIdForNodeIdAsync(nodeId));
            return string.IsNullOrEmpty(permissionName) || (user.PermissionList ?? string.Empty).Split('_').Contains(permissionName);
        }

        /// <summary>
        /// False after sending an unauthenticated user to LoginPage or telling an unauthorized one,
        /// and the caller must stop then.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            if (!await IsUserAuthenticatedToViewContent(nodeId))
            {
                await _navigationService.NavigateAsync("LoginPage");
                return false;
            }
            if (!await IsUserAuthorizedToViewContent(nodeId))
            {
                await _dialogService.DisplayAlertAsync("Not authorized", "You don't have permission to see this content", "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The NodeId_N_PermissionName resource of the NodeId_N resource that holds nodeId (ids
        /// compared case-insensitively); null when none does.
        /// </summary>
        private static string GetPermissionName(string nodeId)
        {
            var resources = Application.Current.Resources;
            for (int i = 0; !string.IsNullOrEmpty(nodeId) && resources.TryGetValue("NodeId_" + i, out object id); i++)
            {
                if (string.Equals(id as string, nodeId, StringComparison.OrdinalIgnoreCase))
                {
                    return resources.TryGetValue("NodeId_" + i + "_PermissionName", out object name) ? name as string : null;
                }
            }
            return null;
        }
    }
}
