using BRINOFEN.Base.Messages;
using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Internal to this assembly, like its payload: shows a reference of an article.
    /// </summary>
    class LoadReferenceEvent : PubSubEvent<LoadReferenceMessage> { }
}
