/*
 * UserContentModel.Content returns this when ContentType is "MCQ": the score as text and a pass
 * flag.
 */
namespace BRINOFEN.Base.Models.User
{
    public class MCQContent
    {
        public string TestScore { get; set; }
        public bool TestIsPassed { get; set; }

    }
}
