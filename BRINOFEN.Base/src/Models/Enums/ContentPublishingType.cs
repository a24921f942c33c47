namespace BRINOFEN.Base.Models.Enums
{
    /// <summary>
    /// How a folder's content is published; stored by name in Folder.ContentPublishingType and
    /// sent by name with content requests.
    /// </summary>
    public enum ContentPublishingType
    {
        None,
        IssueBased,
        IssueBasedTOC,
        FeedBased,
        TagBased
    }
}
