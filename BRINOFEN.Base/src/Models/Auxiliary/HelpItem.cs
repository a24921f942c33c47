/*
 * A help entry made of a title and body text.
 */
namespace BRINOFEN.Base.Models.Auxiliary
{
    public class HelpItem
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
