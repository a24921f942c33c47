/*
 * Holds one analytics event: its name, one key/value pair, a list of parameter pairs and a
 * user-info pair. The list starts null until it is assigned.
 */
using System.Collections.Generic;

namespace BRINOFEN.Base.Models.Analytic
{
    public class AnalyticsEvent
    {
        public string EventName { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public List<KeyValuePair<string, string>> EventParametersAndValues { get; set; }
        public string UserInfoKey { get; set; }
        public string UserInfoValue { get; set; }
    }
}
