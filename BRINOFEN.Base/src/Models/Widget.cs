using SQLite;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// One widget of a page layout, stored in the table "Widget". ClassName names the widget class
    /// in this namespace, StyleProperties holds its JSON settings and DataQuery a SELECT whose rows
    /// map onto Folder or ArticleHtml ([NODE_ID] stands for the quoted id of the folder shown).
    /// </summary>
    [Table("Widget")]
    public class Widget : IContentNode
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string ClassName { get; set; }
        public string StyleProperties { get; set; }
        public string DataQuery { get; set; }
    }
}
