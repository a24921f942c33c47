/*
 * Identifies a user for an app: the current and a deprecated user id, plus a time stamp.
 */
using System;

namespace BRINOFEN.Base.Models.User
{
    public class UserInfoRequestModel
    {
        public string AppId { get; set; }
        public string UserId { get; set; }
        public string DeprecatedUserId { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
