/*
 * Carries a child node's id and title as mutable properties.
 */
namespace BRINOFEN.Base.Messages
{
    public class ContentNavigationChildMessage
    {
        public string NodeId { get; set; }
        public string NodeTitle { get; set; }
    }
}
