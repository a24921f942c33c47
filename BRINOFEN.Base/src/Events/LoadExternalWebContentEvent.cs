using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Opens the given url inside the app.
    /// </summary>
    public class LoadExternalWebContentEvent : PubSubEvent<string> { }
}
