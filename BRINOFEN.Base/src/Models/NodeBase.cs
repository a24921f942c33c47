using Xamarin.Forms;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// One page of a carousel: a content row (an article, an image) or a page built in code (the
    /// widgets page, the back cover). The carousel shows the view LoadSelf builds for it.
    /// </summary>
    public abstract class NodeBase
    {
        public string Id { get; set; }

        /// <summary>
        /// Free content is shown without a signed-in, authorized user.
        /// </summary>
        public bool IsFreeContent { get; set; }

        public virtual View LoadSelf()
        {
            return new StackLayout();
        }
    }
}
