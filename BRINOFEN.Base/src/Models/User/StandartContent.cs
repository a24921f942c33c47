/*
 * One question and answer with an id. For any other ContentType, UserContentModel.Content returns
 * a list of these.
 */
namespace BRINOFEN.Base.Models.User
{
    public class StandartContent
    {
        public string Id { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
