using BRINOFEN.Base.Messages;
using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Published with the carousel position when the swipe gesture is to be rechecked, e.g. as the side menu opens.
    /// </summary>
    public class ToggleIsGestureEnabledEvent : PubSubEvent<CarouselPositionMessage> { }
}
