using BRINOFEN.Base.Models;

namespace BRINOFEN.Base
{
    /// <summary>
    /// A widget of a widgets page. ParentNodeId is the folder the page belongs to, or the group
    /// name when IsGroup is true; Id is the Widget row holding its data query and settings.
    /// </summary>
    public abstract class WidgetBase : NodeBase
    {
        public string ParentNodeId { get; set; }
        public bool IsGroup { get; set; }

        /// <summary>
        /// Releases what the widget holds (event subscriptions, views) once its page is gone.
        /// </summary>
        public abstract void Cleanup();
    }
}
