using BRINOFEN.Base.Models.Enums;

namespace BRINOFEN.Base.Models.Menu
{
    /// <summary>
    /// A top-level menu entry: a folder, an article or a group of folders.
    /// </summary>
    public class MenuCategory
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsMasterFolder { get; set; }
        public MenuItemType MenuItemType { get; set; }
        public string Group { get; set; }
    }
}
