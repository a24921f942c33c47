using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Asks the widgets to drop their subscriptions before the carousel is rebuilt.
    /// </summary>
    public class UnsubscribeEvents : PubSubEvent { }
}
