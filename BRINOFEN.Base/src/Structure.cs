using System;
using System.Globalization;
using BRINOFEN.Base.Models;
using SQLite;

namespace BRINOFEN.Base
{
    /// <summary>
    /// One edge of the content tree, stored in the table "Structure": the node NodeId of table
    /// TableName ("Folder", "ArticleHtml") sits under ParentId. Id is the node's own id too.
    /// NodeName, NodePublishedDate, NodeIsMasterFolder and IsDownloaded are not columns: the
    /// Repository fills them from the node's own row.
    /// </summary>
    [Table("Structure")]
    public class Structure : IContentNode
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string NodeId { get; set; }
        public string TableName { get; set; }
        public string Group { get; set; }
        public string NodeName { get; set; }
        public string NodePublishedDate { get; set; }
        public bool NodeIsMasterFolder { get; set; }
        public bool IsDownloaded { get; set; }

        /// <summary>
        /// NodePublishedDate as a date, so children can be sorted newest first; DateTime.MinValue
        /// when the date is missing or unreadable.
        /// </summary>
        [Ignore]
        public DateTime NodePublishedDateTime =>
            DateTime.TryParse(NodePublishedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
    }
}
