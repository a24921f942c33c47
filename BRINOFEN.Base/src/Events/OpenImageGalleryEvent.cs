using BRINOFEN.Base.Messages;
using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Internal to this assembly, like its payload: opens an article's image gallery.
    /// </summary>
    class OpenImageGalleryEvent : PubSubEvent<ImageGalleryArticleAndSelectedImageIdsMessage> { }
}
