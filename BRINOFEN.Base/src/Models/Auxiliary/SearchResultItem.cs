/*
 * A search hit identified by id and shown by title.
 */
namespace BRINOFEN.Base.Models.Auxiliary
{
    public class SearchResultItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }
}
