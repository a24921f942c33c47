/*
 * Holds the permission strings and feature strings returned for a user.
 */
using System.Collections.Generic;

namespace BRINOFEN.Base.Models.Auth
{
    public class UserStatusResponse
    {
        public List<string> Permissions { get; set; }
        public List<string> Features { get; set; }
    }
}
