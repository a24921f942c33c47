/*
 * Plain data for one widget entry: id, level number, title, subtitle, image path, published date
 * as text, a downloaded flag and the parent name.
 */
namespace BRINOFEN.Base.Models.Templates
{
    public class TemplateWidgetNode
    {
        public string Id { get; set; }
        public int LevelIdentifier { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string ImagePath { get; set; }
        public string PublishedDate { get; set; }
        public bool IsDownloaded { get; set; }
        public string ParentName { get; set; }
    }
}
