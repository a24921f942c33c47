using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Progress of the issue being downloaded, from 0 to 1.
    /// </summary>
    public class CurrentDownloadProgressEvent : PubSubEvent<double> { }
}
