using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Resets navigation to the carousel of the given root node.
    /// </summary>
    public class GoToRootEvent : PubSubEvent<string> { }
}
