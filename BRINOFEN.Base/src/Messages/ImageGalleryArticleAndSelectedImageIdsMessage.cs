/*
 * An assembly-internal message pairing an article id with a selected image id.
 */
namespace BRINOFEN.Base.Messages
{
    class ImageGalleryArticleAndSelectedImageIdsMessage
    {
        public string ArticleId { get; set; }
        public string SelectedImageId { get; set; }
    }
}
