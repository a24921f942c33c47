/*
 * Defines the SQLite "Settings" table row: a string key and value, plus an id.
 */
using SQLite;

namespace BRINOFEN.Base.Models.Structure
{
    [Table("Settings")]
    public class Settings : IContentNode
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
