/*
 * Carries a node id and title, plus a separate node id used for positioning.
 */
namespace BRINOFEN.Base.Messages
{
    public class ContentNavigationAndPositionMessage
    {
        public string NodeId { get; set; }
        public string NodeTitle { get; set; }
        public string NodeIdForPosition { get; set; }
    }
}
