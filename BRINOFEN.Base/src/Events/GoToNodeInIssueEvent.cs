using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Opens the given node of the current issue in the carousel.
    /// </summary>
    public class GoToNodeInIssueEvent : PubSubEvent<string> { }
}
