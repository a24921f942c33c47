using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Rebuilds the menu; true when it follows a content update.
    /// </summary>
    public class MenuResetEvent : PubSubEvent<bool> { }
}
