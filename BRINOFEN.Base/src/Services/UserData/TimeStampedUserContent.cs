using System.Collections.Generic;

using BRINOFEN.Base.Models.User;

namespace BRINOFEN.Base.Services.UserData
{
    /// <summary>
    /// Class for storing time stamped user content.
    /// Stores UserInformation next to CPD details
    /// </summary>
    public class TimeStampedUserContent
    {
        /// <summary>
        /// This stamp is kept as text and is not parsed here.
        /// </summary>
        public string TimeStamp { get; set; }
        public List<UserContentModel> UserContentData { get; set; }
        public UserInformation UserInformation { get; set; }
    }
}
