/*
 * Declares an assembly-internal Prism pub/sub event whose payload is a single bool.
 */
using Prism.Events;

namespace BRINOFEN.Base.Events
{
    class ReloadCarouselContentEvent : PubSubEvent<bool>
    {
    }
}
