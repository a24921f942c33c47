using Prism.Events;
using SQLite;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// An HTML article, stored in the table "ArticleHtml", and its page in a carousel. Id and
    /// IsFreeContent are columns too, inherited from NodeBase.
    /// </summary>
    [Table("ArticleHtml")]
    public class ArticleHtml : NodeBase, IContentNode
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IFileAccessService _fileAccessService;

        public ArticleHtml()
        {
        }

        public ArticleHtml(string id) : this(id, null, null)
        {
        }

        public ArticleHtml(string id, IEventAggregator eventAggregator, IFileAccessService fileAccessService)
        {
            Id = id;
            _eventAggregator = eventAggregator;
            _fileAccessService = fileAccessService;
        }

        public string Name { get; set; }
        public string Summary { get; set; }
        public string ImageId { get; set; }
        public string PublishedDate { get; set; }
        /// <summary>
        /// The article's address on the web, used when it is shared.
        /// </summary>
        public string WebLink { get; set; }
        /// <summary>
        /// The article body.
        /// </summary>
        public string Html { get; set; }
    }
}
