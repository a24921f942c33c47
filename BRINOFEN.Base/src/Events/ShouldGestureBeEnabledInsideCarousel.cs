using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Asks the carousel to recheck whether swiping is enabled.
    /// </summary>
    public class ShouldGestureBeEnabledInsideCarousel : PubSubEvent { }
}
