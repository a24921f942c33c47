namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// Settings of the accordion widgets, read from the widget's StyleProperties JSON: the hero
    /// title settings plus the colours of groups and their items.
    /// </summary>
    public class WidgetSettings : HeroFullWidthSettings
    {
        public string GroupingTitleColor { get; set; }
        public string ChildItemTitleColor { get; set; }
        /// <summary>
        /// Group background colours, used in turn.
        /// </summary>
        public string[] GroupingColors { get; set; }
    }
}
