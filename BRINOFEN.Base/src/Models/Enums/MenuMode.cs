namespace BRINOFEN.Base.Models.Enums
{
    /// <summary>
    /// What the menu lists: the root's folders, or the content of one folder.
    /// </summary>
    public enum MenuMode
    {
        Root,
        FolderContent
    }
}
