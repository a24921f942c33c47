namespace BRINOFEN.Base.Models.Enums
{
    /// <summary>
    /// What a menu entry opens. Folder and ArticleHtml are also Structure.TableName values.
    /// </summary>
    public enum MenuItemType
    {
        Folder,
        ArticleHtml,
        Group,
        MultiplePublicationsParent
    }
}
