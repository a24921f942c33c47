using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Uploads the current user's records at once.
    /// </summary>
    public class UserContentChangedForceUpdateToServerEvent : PubSubEvent { }
}
