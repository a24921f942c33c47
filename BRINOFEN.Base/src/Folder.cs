using System;
using System.Globalization;
using BRINOFEN.Base.Models;
using SQLite;

namespace BRINOFEN.Base
{
    /// <summary>
    /// A folder of the content tree (root, publication, issue or section), stored in the table
    /// "Folder". A master folder is an issue: the unit that is downloaded and deleted as a whole.
    /// </summary>
    [Table("Folder")]
    public class Folder : IContentNode
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string Subtitle { get; set; }
        public string ImageId { get; set; }
        public string PublishedDate { get; set; }
        public bool IsDownloaded { get; set; }
        public bool IsMasterFolder { get; set; }
        /// <summary>
        /// The name of a ContentPublishingType member, e.g. "IssueBased" or "FeedBased".
        /// </summary>
        public string ContentPublishingType { get; set; }
        public string Group { get; set; }
        public string WidgetLayoutId { get; set; }
        /// <summary>
        /// When the CMS last changed the folder; sent back when asking for updates.
        /// </summary>
        public string UpdatedTimeStamp { get; set; }

        /// <summary>
        /// PublishedDate as a date; DateTime.MinValue when it is missing or unreadable.
        /// </summary>
        [Ignore]
        public DateTime PublishedDateTime =>
            DateTime.TryParse(PublishedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
    }
}
