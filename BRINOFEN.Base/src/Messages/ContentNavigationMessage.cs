/*
 * Carries a navigation target. BackCover sets only NodeId and NodeTitle, leaving NodeGroupName
 * null.
 */
namespace BRINOFEN.Base.Messages
{
    public class ContentNavigationMessage
    {
        public string NodeId { get; set; }
        public string NodeTitle { get; set; }
        public string NodeGroupName { get; set; }
    }
}
