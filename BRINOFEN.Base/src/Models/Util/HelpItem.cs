/*
 * A title and text pair. The attributes fix the JSON property names.
 */
using Newtonsoft.Json;

namespace BRINOFEN.Base.Models.Util
{
    public class HelpItem
    {
        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }
    }
}
