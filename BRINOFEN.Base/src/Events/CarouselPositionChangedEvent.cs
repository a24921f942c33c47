/*
 * Declares a Prism pub/sub event that delivers a ContentNavigationMessage to subscribers.
 */
using BRINOFEN.Base.Messages;
using Prism.Events;

namespace BRINOFEN.Base.Events
{
    public class CarouselPositionChangedEvent : PubSubEvent<ContentNavigationMessage> { }
}
