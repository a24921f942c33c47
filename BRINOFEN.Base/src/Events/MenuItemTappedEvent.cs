using BRINOFEN.Base.Messages;
using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Moves the carousel to the tapped node.
    /// </summary>
    public class MenuItemTappedEvent : PubSubEvent<ItemTappedMessage> { }
}
