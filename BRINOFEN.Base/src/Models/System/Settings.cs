/*
 * Content node holding a named string value and an id.
 */
namespace BRINOFEN.Base.Models.System
{
    public class Settings : IContentNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

    }
}
