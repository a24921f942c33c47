/*
 * An assembly-internal message pairing an article id with a reference id.
 */
namespace BRINOFEN.Base.Messages
{
    class LoadReferenceMessage
    {
        public string ArticleId { get; set; }
        public string ReferenceId { get; set; }
    }
}
