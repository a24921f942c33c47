/*
 * An id, name and float value. The JsonProperty attributes fix the JSON names whatever the C#
 * names become.
 */
using Newtonsoft.Json;

namespace BRINOFEN.Base.Models.Util
{
    public class SelectListItem
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public float Value { get; set; }

        
    }
}
