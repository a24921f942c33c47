using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Selects in the menu the node now shown in the carousel.
    /// </summary>
    public class SyncSelectedMenuItemToCarouselPosEvent : PubSubEvent<string> { }
}
