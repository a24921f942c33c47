using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Opens the given url in the system browser.
    /// </summary>
    public class OpenExternalContentInNativeBrowserEvent : PubSubEvent<string> { }
}
