/*
 * Describes a selected folder by its id, name and type string.
 */
namespace BRINOFEN.Base.Messages
{
    public class FolderSelectedNavigationMessage
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
