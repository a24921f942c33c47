using Prism.Events;

namespace BRINOFEN.Base.Events
{
    /// <summary>
    /// Shows the rate-this-app page.
    /// </summary>
    public class DisplayRateThisAppPageEvent : PubSubEvent { }
}
