using System;
using System.Globalization;
using SQLite;

namespace BRINOFEN.Base.Models.Profile
{
    /// <summary>
    /// A member who has logged in on this device, stored in the table "User". The current user is
    /// the one with IsCurrentUser set; the CPD years are kept as text.
    /// </summary>
    [Table("User")]
    public class AppUser : IContentNode
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string UserEmail { get; set; }
        public bool IsAuthorized { get; set; }
        public bool IsCurrentUser { get; set; }
        /// <summary>
        /// UTC time of the last login, as "yyyy-MM-dd HH:mm:ss.fffffff".
        /// </summary>
        public string LastAuth { get; set; }
        public string LoginType { get; set; }
        public string PermissionList { get; set; }
        public string UserToken { get; set; }
        public string CPDYear { get; set; }
        public string ActiveCPDYear { get; set; }
        public int VALMEMEXUserId { get; set; }
        public string ValmemexMembershipId { get; set; }
        public string GphcNumber { get; set; }
        public string PracticeArea { get; set; }
        public string Location { get; set; }
        public DateTime RegisteredDateTime { get; set; }

        /// <summary>
        /// LastAuth as a date; DateTime.MinValue when it is missing or unreadable.
        /// </summary>
        [Ignore]
        public DateTime LastAuthDateTime =>
            DateTime.TryParse(LastAuth, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
    }
}
