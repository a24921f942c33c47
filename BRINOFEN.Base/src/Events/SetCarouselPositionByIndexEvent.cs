using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Moves the carousel to the given index.
    /// </summary>
    public class SetCarouselPositionByIndexEvent : PubSubEvent<int> { }
}
