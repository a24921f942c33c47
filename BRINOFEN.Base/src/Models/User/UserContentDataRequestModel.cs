/*
 * Request body that bundles a user's ids and email, the app id and numeric version, a client time
 * stamp, the user's content entries and their profile.
 */
using System.Collections.Generic;

namespace BRINOFEN.Base.Models.User
{
    public class UserContentDataRequestModel
    {
        public string Id { get; set; }
        public string AppId { get; set; }
        public string Email { get; set; }
        public int AppVersion { get; set; }
        public string UserId { get; set; }
        public string ClientTimeStamp { get; set; }
        public List<UserContentModel> UserContent { get; set; }
        public UserInformation UserInfo { get; set; }

    }
}
