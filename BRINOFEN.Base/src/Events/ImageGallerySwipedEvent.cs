using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Moves the gallery on by the given number of images.
    /// </summary>
    public class ImageGallerySwipedEvent : PubSubEvent<int> { }
}
