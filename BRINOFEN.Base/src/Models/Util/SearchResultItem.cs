/*
 * Pairs an id with a title for one search result.
 */
namespace BRINOFEN.Base.Models.Util
{
    public class SearchResultItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }
}
