using SQLite;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// A page layout, stored in the table "WidgetLayout"; its widgets point at it by WidgetLayoutId.
    /// </summary>
    [Table("WidgetLayout")]
    public class WidgetLayout : IContentNode
    {
        [PrimaryKey]
        public string Id { get; set; }
    }
}
