using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Opens the video player on the given video link.
    /// </summary>
    public class OpenVideoPlayerPageEvent : PubSubEvent<string> { }
}
