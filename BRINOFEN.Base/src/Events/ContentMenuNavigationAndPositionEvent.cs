using BRINOFEN.Base.Messages;
using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Published with the node to open and the node to position the carousel on.
    /// </summary>
    public class ContentMenuNavigationAndPositionEvent : PubSubEvent<ContentNavigationAndPositionMessage> { }
}
