/*
 * Defines the SQLite "Image" table row. Id is the primary key, ParentId points to another node,
 * and both time stamps are kept as plain strings.
 */
using SQLite;

namespace BRINOFEN.Base.Models.Structure
{
    [Table("Image")]
    public class Image : IContentNode
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Location { get; set; }
        public string Caption { get; set; }
        public string Source { get; set; }
        public string UpdatedTimeStamp { get; set; }
        public string DeletedTimeStamp { get; set; }
    }
}
