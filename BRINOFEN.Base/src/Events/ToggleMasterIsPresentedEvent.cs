using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Shows (true) or hides (false) the side menu.
    /// </summary>
    public class ToggleMasterIsPresentedEvent : PubSubEvent<bool> { }
}
