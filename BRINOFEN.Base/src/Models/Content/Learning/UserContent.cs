/*
 * A sqlite-net row in table UserContent keyed by Id. It holds one item of user content for an
 * article, with its type, name, update time and a Deleted flag.
 */
using SQLite;
using Xamarin.Essentials;

namespace BRINOFEN.Base.Models.Content.Learning
{
    [Table("UserContent")]
    public class UserContent : IContentNode
    {
        private string _id;
        [PrimaryKey]
        public string Id
        {
            get { return _id; }
            // Assigning null throws NullReferenceException, because ToString is called on the
            // incoming value.
            set { _id = value.ToString(); }
        }

        public string ArticleId { get; set; }
        public string UserId { get; set; }
        public string CpdGuid { get; set; }
        public string ContentType { get; set; }
        public string Content { get; set; }
        public string Name { get; set; }
        public string UpdateDate { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// [Ignore] keeps ContentIdentifier and ContentAsString out of the table, so their values
        /// exist only in memory.
        /// </summary>
        [Ignore]
        public string ContentIdentifier{ get; set; }
        [Ignore]
        public string ContentAsString { get; set; }
    }
}
