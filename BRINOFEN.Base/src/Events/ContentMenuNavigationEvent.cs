using BRINOFEN.Base.Messages;
using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Published with the node chosen from a widget or the menu.
    /// </summary>
    public class ContentMenuNavigationEvent : PubSubEvent<ContentNavigationMessage> { }
}
