namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// A row the repositories read by its string Id (BaseRepository.GetObject and GetQuery).
    /// </summary>
    public interface IContentNode
    {
        string Id { get; set; }
    }
}
